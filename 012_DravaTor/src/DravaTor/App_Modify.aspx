<%@ Page Language="C#" Inherits="DravaTor.App_Modify" AutoEventWireup="false" %>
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
<tr><td><label id="lblAppGroup" runat="server"></label></td><td><asp:DropDownList id="ddlAppGroup" runat="server" /></td></tr>
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblRights" runat="server"></label></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
<tr><td><asp:HyperLink id="hlSummary" runat="server" NavigateUrl="javascript:" /></td></tr>
</table>
<table id="Table4" runat="server">
<tr><td><label id="lblOptions" runat="server"></label></td><td></td></tr>
<tr><td><asp:CheckBox id="chbRR" runat="server" /></td></tr>
<tr><td><asp:CheckBox id="chbAR" runat="server" /></td></tr>
<tr><td><asp:CheckBox id="chbRR2" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" /><asp:Button id="btDelete" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:Literal id="lJavaScript" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lTitleText" runat="server" Visible="false" />
<asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" />
<input type="hidden" id="hf" runat="server" />
<asp:Literal id="vsjs" runat="server" />
</form>
</body>
</html>
