<%@ Page Language="C#" Inherits="DravaTor.ScriptDesigner.MailBuilder_Page" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="../MultiListBox.ascx" %>
<%@ Register TagPrefix="sd" TagName="VariableXColumnXValue" Src="../ScriptDesigner/VariableXColumnXValue.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<asp:Literal id="c" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /><input type="hidden" id="hfHeader" runat="server" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblFrom" runat="server"></label></td><td><sd:VariableXColumnXValue id="vcv1" runat="server" /></td><td><asp:Literal id="l1" runat="server" /></td></tr>
<tr><td><label id="lblTo" runat="server"></label></td><td><sd:VariableXColumnXValue id="vcv2" runat="server" /></td><td><asp:Literal id="l2" runat="server" /></td></tr>
<tr><td><label id="lblCc" runat="server"></label></td><td><sd:VariableXColumnXValue id="vcv3" runat="server" /></td><td><asp:Literal id="l3" runat="server" /></td></tr>
<tr><td><label id="lblSubject" runat="server"></label></td><td><sd:VariableXColumnXValue id="vcv4" runat="server" /></td><td><asp:Literal id="l4" runat="server" /></td></tr>
<tr><td><label id="lblPriority" runat="server"></label></td><td colspan="2"><asp:DropDownList id="ddlPriority" runat="server" /></td></tr>
<tr><td><label id="lblOptions" runat="server"></label></td><td colspan="2"><asp:CheckBox id="chbLink" runat="server" /> <asp:Literal id="lColor" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblHeader" runat="server"></label></td><td><asp:TextBox id="tbHeader" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></td></tr>
<tr><td colspan="2"><label id="lblColumns" runat="server"></label></td></tr>
<tr><td colspan="2"><uc:MultiListBox id="mlb" runat="server" /></td></tr>
<tr><td colspan="2"><label id="lblFooter" runat="server"></label></td></tr>
<tr><td colspan="2"><asp:TextBox id="tbFooter" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></td></tr>
<tr><td colspan="2"></td></tr>
<tr><td colspan="2"><asp:TextBox id="tbRfv" runat="server" Text="-" style="display:none" /><asp:RequiredFieldValidator id="rfv" runat="server" ControlToValidate="tbRfv" Display="Dynamic" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" /> <asp:Button id="btDelete" runat="server" /></td></tr>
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
