<%@ Page Language="C#" Inherits="DravaTor.ViewFields.History_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="../MultiListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="../QueryBuilder.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<asp:Literal id="lTitle" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName" runat="server" /></td><td><asp:TextBox id="tbName" runat="server" Width="300" /> <asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" /></td></tr>
<tr><td><label id="lblWidth" runat="server" /></td><td><asp:TextBox id="tbWidth" runat="server" Width="50" /> <asp:RangeValidator id="rvWidth" runat="server" ControlToValidate="tbWidth" Type="Integer" MinimumValue="0" MaximumValue="10000" Display="None" /></td></tr>
<tr><td><label id="lblQuery" runat="server" /></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /> <asp:RequiredFieldValidator id="rfvQuery" runat="server" Display="None" /> <asp:RangeValidator id="rvQuery" runat="server" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="None" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblOptions1" runat="server" /></td><td><asp:CheckBox id="chbShowFilters" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbRefreshFilter" runat="server" /> <asp:Literal id="lRefreshFilter" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblColumns1" runat="server" /></td><td><uc:MultiListBox id="GridColumns" runat="server" /></td></tr>
<tr><td><label id="lblColumns2" runat="server" /></td><td><uc:MultiListBox id="DetailColumns" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblOptions2" runat="server" /></td><td><asp:CheckBox id="chbShowGrid" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowDetails" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowToolTip" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowUpperToolbar" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbShowFooter" runat="server" /></td></tr>
<tr><td><label id="lblOptions3" runat="server" /></td><td><asp:CheckBox id="chbDenyCustomization" runat="server" /></td></tr>
</table>
<table id="Table6" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRights" runat="server" /></td><td><uc:MultiListBox id="Rights1" runat="server" /></td></tr>
</table>
<table id="Table7" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblLocation" runat="server" /></td><td><asp:DropDownList id="ddlLocation" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Button id="btSave" runat="server" /> <asp:Button id="btDelete" runat="server" CausesValidation="False" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
