<%@ Page Language="C#" Inherits="DravaTor.PortletDataGrid2_Customise" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<html>
<head>
<title>Customise</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Dialog" onload="lo();">
<form runat="server">
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lTitleText" runat="server" Visible="false" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRpp" runat="server"></label></td><td><asp:DropDownList id="ddlRpp" runat="server" CssClass="ddl" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblUsers" runat="server"></label></td></tr>
<tr><td><uc:MultiListBox id="mlbu" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="TableButtons" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Button id="btSave2" runat="server" CssClass="bt" /></td><td><asp:Button id="btSave" runat="server" CssClass="bt" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
