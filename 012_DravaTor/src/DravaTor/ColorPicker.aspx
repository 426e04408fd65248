<%@ Page Language="C#" Inherits="DravaTor.ColorPicker" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="HScrollBar" Src="HScrollBar.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main2" onload="lo();">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="tbl" runat="server" cellspacing="1" cellpadding="0">
<tr><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td><td></td></tr>
</table>
<table id="Table2" runat="server">
<tr><td><label id="lblRed" runat="server"></label></td><td><uc:HScrollBar id="HScrollBar1" runat="server" /></td></tr>
<tr><td><label id="lblGreen" runat="server"></label></td><td><uc:HScrollBar id="HScrollBar2" runat="server" /></td></tr>
<tr><td><label id="lblBlue" runat="server"></label></td><td><uc:HScrollBar id="HScrollBar3" runat="server" /></td></tr>
<tr><td><label id="lblColor" runat="server"></label></td><td><table id="Table3" runat="server" cellspacing="0" cellpadding="0" border="1"><tr><td class="cp"><img src="Images/1x1.gif" width="60" height="20" alt="" /></td></tr></table></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hf" runat="server" /><asp:Button id="bt" runat="server" CssClass="h" CausesValidation="false" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
