<%@ Page Language="C#" Inherits="DravaTor.DataGrid_Excel" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="HfValue" Src="HfValue.ascx" %>
<html>
<head>
<title><asp:Literal id="lTitleText" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<uc:HfValue id="HfValue1" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblType" runat="server"></label></td><td><asp:RadioButtonList id="rbl" runat="server" CssClass="rbl" onclick="lo();" /></td></tr>
<tr><td colspan="2"></td></tr>
<tr><td><label id="lblSelect" runat="server"></label></td><td><input type="file" id="file" runat="server" /><asp:Literal id="lUpload" runat="server" /><asp:Button id="btUpload" runat="server" CssClass="btm4" /></td></tr>
<tr><td></td><td><asp:Label id="lblWaitFile" runat="server" /></td></tr>
<tr><td><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbAllColumns" runat="server" CssClass="chb" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btOK" runat="server" Text="OK" CssClass="btm0" /></td></tr>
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
