<%@ Page Language="C#" Inherits="DravaTor.Tree_Customise" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<html>
<head>
<title><asp:Literal id="lTitleText" runat="server" /></title>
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
<tr><td><label id="lblColumns" runat="server"></label></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblUsers" runat="server"></label></td><td><uc:MultiListBox id="mlbu" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><table id="TableButtons" runat="server"><tr><td><asp:Button id="btSave" runat="server" CssClass="btm0" /></td><td><asp:Button id="btSave2" runat="server" CssClass="btm4" /></td></tr></table></td></tr>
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
