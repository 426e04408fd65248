<%@ Page Language="C#" Inherits="DravaTor.ViewFields.TimeTable_Control" AutoEventWireup="false" %>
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
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td colspan="2"><table id="Table2" runat="server" cellspacing="0" cellpadding="2"><tr><td><label id="lblName" runat="server" /></td><td><asp:TextBox id="tbName" runat="server" Width="300" /> <asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" /></td></tr><tr><td><label id="lblQuery" runat="server" /></td><td><uc:QueryBuilder id="QueryBuilder1" runat="server" /> <asp:RequiredFieldValidator id="rfvQuery" runat="server" Display="None" /> <asp:RangeValidator id="rvQuery" runat="server" Type="Integer" MinimumValue="1" MaximumValue="2147483647" Display="None" /></td></tr><tr><td><label id="lblType" runat="server" /></td><td><asp:DropDownList id="ddlType" runat="server" onchange="lo();" /></td></tr><tr><td><label id="lblFromTo" runat="server" /></td><td><asp:DropDownList id="ddlFromTo" runat="server" /></td></tr><tr><td><label id="lblFrom" runat="server" /></td><td><asp:DropDownList id="ddlFrom" runat="server" /> <asp:RequiredFieldValidator id="rfvFrom" runat="server" ControlToValidate="ddlFrom" Display="None" /></td></tr><tr><td><label id="lblTo" runat="server" /></td><td><asp:DropDownList id="ddlTo" runat="server" /> <asp:RequiredFieldValidator id="rfvTo" runat="server" ControlToValidate="ddlTo" Display="None" /></td></tr><tr><td><label id="lblTitle" runat="server" /></td><td><asp:DropDownList id="ddlTitle" runat="server" /></td></tr><tr><td><label id="lblDefault" runat="server" /></td><td><asp:DropDownList id="ddlDefault" runat="server" /></td></tr><tr><td><label id="lblColor" runat="server" /></td><td><asp:TextBox id="tbColor" runat="server" Width="80" /> <a id="cp" runat="server" href="javascript:"><img id="imcp" runat="server" src="~/Images/ColorPicker.gif" alt="..." /></a></td></tr><tr><td><label id="lblOptions" runat="server" /></td><td><asp:CheckBox id="chbNew" runat="server" /> <br> <asp:CheckBox id="chbDenyOpen" runat="server" /></td></tr></table><table id="Table8" runat="server" cellspacing="0" cellpadding="2"><tr><td><label id="lblResources" runat="server" /></td><td><uc:QueryBuilder id="qb2" runat="server" /></td></tr></table><table id="Table4" runat="server" cellspacing="0" cellpadding="2"><tr><td><label id="lblColumns1" runat="server" /></td><td><uc:MultiListBox id="mlb1" runat="server" /></td></tr></table><table id="Table5" runat="server" cellspacing="0" cellpadding="2"><tr><td><label id="lblColumns2" runat="server" /></td><td><uc:MultiListBox id="mlb2" runat="server" /></td></tr></table><table id="Table6" runat="server" cellspacing="0" cellpadding="2"><tr><td><label id="lblRights" runat="server" /></td><td><uc:MultiListBox id="Rights1" runat="server" /></td></tr></table><table id="Table7" runat="server" cellspacing="0" cellpadding="2"><tr><td><label id="lblLocation" runat="server" /></td><td><asp:DropDownList id="ddlLocation" runat="server" /></td></tr></table></td></tr>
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
<asp:Literal id="l" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
