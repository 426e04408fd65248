<%@ Page Language="C#" Inherits="DravaTor.Form_Modify" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="~/MultiListBox.ascx" %>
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
<tr><td colspan="2"><asp:Label id="lblLocation" runat="server" /></td></tr>
<tr><td><label id="lblApp" runat="server"></label></td><td><asp:DropDownList id="ddlAppGroup" runat="server" /><asp:DropDownList id="ddlApp" runat="server" /></td></tr>
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" /></td></tr>
<tr><td><label id="lblOptions1" runat="server"></label></td><td><asp:CheckBox id="chbDisableJavaScript" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblOptions2" runat="server"></label></td><td><asp:CheckBox id="chbDenyHistory" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server">
<tr><td><label id="lblOwnerRight" runat="server"></label></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
</table>
<table id="Table5" runat="server">
<tr><td><label id="lblRights" runat="server"></label></td><td><uc:MultiListBox id="mlb2" runat="server" /></td></tr>
</table>
<table id="Table6" runat="server">
<tr><td><label id="lblOptions3" runat="server"></label></td><td><asp:CheckBox id="chbRR" runat="server" /><br><asp:CheckBox id="chbAR" runat="server" /><br><asp:CheckBox id="chbRR2" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblIdentifier" runat="server" /></td></tr>
<tr><td><label id="lblIdentifier2" runat="server"></label></td><td><asp:TextBox id="tbIdentifier" runat="server" /><asp:Button id="bt" runat="server" Enabled="false" /></td></tr>
<tr><td><label id="lblRepair" runat="server"></label></td><td><asp:Button id="bt2" runat="server" /> <asp:Literal id="l" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblIndex" runat="server" /></td></tr>
<tr><td><label id="lblIndex2" runat="server"></label></td><td><asp:DropDownList id="ddlIndex" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblView" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbView" runat="server" /><br><asp:Literal id="lView" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr>
<td>
<table id="TableButtons" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td></td><td></td><td></td><td></td><td><asp:Button id="btSave" runat="server" /><asp:Button id="btDelete" runat="server" /><asp:Button id="btC" runat="server" Text="C" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" />
<asp:RequiredFieldValidator id="rfvApp" runat="server" ControlToValidate="ddlApp" Display="None" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:Literal id="lTitleText" runat="server" Visible="false" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
