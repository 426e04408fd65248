<%@ Page Language="C#" Inherits="DravaTor.AppGroup_Import" AutoEventWireup="false" %>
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
<tr><td><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbOwner" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbHistory" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbRights" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbLinks" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td></td></tr>
<tr><td><label id="lblSelect" runat="server"></label></td><td><input type="file" id="file" runat="server" /><asp:Literal id="lUpload" runat="server" /><asp:Button id="btUpload" runat="server" CssClass="btm4" /></td></tr>
<tr><td></td><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><table id="Table4" runat="server"><tr><td><asp:Label id="lblMessage" runat="server" /></td></tr></table></td></tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
