<%@ Page Language="C#" Inherits="DravaTor.ViewPage_Modify" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<html>
<head>
<title><asp:Literal id="lTitleText" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<asp:Literal id="lTitle" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName" runat="server" /></td><td><asp:TextBox id="tbName" runat="server" Width="300" MaxLength="250" /><asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" /></td></tr>
<tr><td><label id="lblType" runat="server" /></td><td><asp:RadioButtonList id="rbl" runat="server" onclick="lo();" /></td></tr>
<tr><td></td><td><asp:Label id="lblInfo" runat="server" /></td></tr>
<tr><td><label id="lblUrl" runat="server" /></td><td><asp:TextBox id="tbUrl" runat="server" Width="300" /></td></tr>
<tr><td><label id="lblForm" runat="server" /></td><td><asp:DropDownList id="ddlForm" runat="server" /></td></tr>
<tr><td><label id="lblBackViewPage" runat="server" /></td><td><asp:DropDownList id="ddlBackViewPage" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblOptions1" runat="server" /></td><td><asp:CheckBox id="chbOnlyForPortlet" runat="server" /></td></tr>
<tr><td><label id="lblOptions2" runat="server" /></td><td><asp:CheckBox id="chbHidePortletIfEmpty" runat="server" /></td></tr>
<tr><td><label id="lblInterval" runat="server" /></td><td><asp:DropDownList id="ddlInterval" runat="server" /></td></tr>
<tr><td><label id="lblOptions3" runat="server" /></td><td><asp:CheckBox id="chbOpenFirstRecord" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRights" runat="server" /></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbRR" runat="server" /><br><asp:CheckBox id="chbAR" runat="server" /><br><asp:CheckBox id="chbRR2" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblApp" runat="server" /></td><td><asp:DropDownList id="ddlAppGroup" runat="server" /> <asp:DropDownList id="ddlApp" runat="server" /> <asp:DropDownList id="ddlCategory" runat="server" /><asp:RequiredFieldValidator id="rfvApp" runat="server" ControlToValidate="ddlApp" InitialValue="0" Display="None" /></td></tr>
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
