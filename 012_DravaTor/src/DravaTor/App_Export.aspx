<%@ Page Language="C#" Inherits="DravaTor.App_Export" AutoEventWireup="false" %>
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
<tr><td><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbFiles" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbData" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbSystem" runat="server" CssClass="chb" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbPartOfSystem" runat="server" CssClass="chb" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btExport" runat="server" CssClass="btm0" /></td></tr>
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
