<%@ Page Language="C#" Inherits="DravaTor.Portlets_Config" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox_ViewField" Src="MultiListBox_ViewField.ascx" %>
<html>
<head>
<title>Portlets</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Dialog" onload="lo();">
<form runat="server">
<input type="hidden" id="hfHeader" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<uc:MultiListBox_ViewField id="mlb1" runat="server" />
<uc:MultiListBox_ViewField id="mlb2" runat="server" />
<uc:MultiListBox_ViewField id="mlb3" runat="server" />
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblInterval" runat="server"></label></td><td><asp:DropDownList id="ddlInterval" runat="server" CssClass="ddl" /><asp:RequiredFieldValidator id="rfvInterval" runat="server" ControlToValidate="ddlInterval" Display="None" /></td></tr>
<tr><td valign="top"><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbImage" runat="server" /> <asp:Literal id="lImage" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblUsers" runat="server"></label></td></tr>
<tr><td><uc:MultiListBox id="mlbu" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server"></label></td></tr>
<tr><td><asp:RadioButtonList id="rbl" runat="server" RepeatDirection="Horizontal" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="TableButtons" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td></td><td></td><td></td><td><asp:Button id="btSave2" runat="server" CssClass="bt" /></td><td><asp:Button id="btSave" runat="server" CssClass="bt" /></td></tr>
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
