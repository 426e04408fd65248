<%@ Page Language="C#" Inherits="DravaTor.ViewFields.Tab_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="../MultiListBox.ascx" %>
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
<tr><td><label id="lblText" runat="server" /></td><td><asp:TextBox id="tbText" runat="server" Width="300" /> <asp:RequiredFieldValidator id="rfvText" runat="server" ControlToValidate="tbText" Display="None" /></td></tr>
<tr><td><label id="lblStyle" runat="server" /></td><td><asp:RadioButtonList id="rblStyle" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblRights" runat="server" /></td><td><uc:MultiListBox id="Rights1" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblLocation" runat="server" /></td><td><asp:DropDownList id="ddlLocation" runat="server" /></td></tr>
<tr><td><label id="lblNewType" runat="server" /></td><td><asp:DropDownList id="ddlNewType" runat="server" /> <asp:Button id="btGoType" runat="server" CausesValidation="False" /></td></tr>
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
<asp:Label id="lblMessage" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
