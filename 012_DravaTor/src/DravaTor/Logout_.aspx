<%@ Page Language="C#" Inherits="DravaTor.Logout_" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="ComboBox.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblLoginName" runat="server"></label></td><td><uc:ComboBox id="cb" runat="server" /></td></tr>
<tr><td><label id="lblPassword" runat="server"></label></td><td><asp:TextBox id="tbPassword" runat="server" TextMode="Password" /><asp:Literal id="lCipher" runat="server" /><asp:Button id="btCipher" runat="server" style="display:none" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblLoginName2" runat="server"></label></td><td><asp:TextBox id="tbLoginName2" runat="server" ReadOnly="true" /></td></tr>
<tr><td><label id="lblActual" runat="server"></label></td><td><asp:TextBox id="tbActual" runat="server" TextMode="Password" /></td></tr>
<tr><td><label id="lblNew" runat="server"></label></td><td><asp:TextBox id="tbNew" runat="server" TextMode="Password" /></td></tr>
<tr><td><label id="lblNew2" runat="server"></label></td><td><asp:TextBox id="tbNew2" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Literal id="lNew2" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server">
<tr><td><label id="lblOptions" runat="server"></label></td></tr>
<tr><td><asp:CheckBox id="chbClearList" runat="server" /></td></tr>
<tr><td><asp:Literal id="l" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr>
<td>
<table id="ButtonTable" runat="server">
<tr><td><asp:Button id="btLogin" runat="server" /></td><td><asp:Button id="btSave" runat="server" /></td><td></td><td><asp:Button id="btLogout" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
