<%@ Page Language="C#" Inherits="DravaTor.LinkedServer_Modify" AutoEventWireup="false" %>
<html>
<head>
<title>Linked server</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Dialog" onload="lo();">
<form runat="server">
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lTitleText" runat="server" Visible="false" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Label id="lblMessage" runat="server" /> <asp:Label id="lblSystemMessage" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" CssClass="tb" /><asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" /></td><td><asp:Literal id="lName" runat="server" /></td></tr>
<tr><td><label id="lblURL" runat="server"></label></td><td><asp:TextBox id="tbURL" runat="server" CssClass="tb" /><asp:RequiredFieldValidator id="rfvURL" runat="server" ControlToValidate="tbURL" Display="None" /></td><td><asp:Literal id="lUrl" runat="server" /></td></tr>
<tr><td><label id="lblIntranetURL" runat="server"></label></td><td><asp:TextBox id="tbIntranetURL" runat="server" CssClass="tb" /><asp:RequiredFieldValidator id="rfvIntranetURL" runat="server" ControlToValidate="tbIntranetURL" Display="None" /></td><td><asp:Literal id="lIntranetUrl" runat="server" /></td></tr>
<tr><td><label id="lblPassword" runat="server"></label></td><td><asp:TextBox id="tbPassword" runat="server" CssClass="tb" TextMode="Password" /></td><td></td></tr>
<tr><td><label id="lblLanguage" runat="server"></label></td><td><asp:DropDownList id="ddlLanguage" runat="server" CssClass="ddl" /></td><td><asp:Literal id="lLanguage" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Button id="btSave" runat="server" CssClass="bt" /> <asp:Button id="btDelete" runat="server" CssClass="bt" CausesValidation="false" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowMessageBox="true" ShowSummary="false" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
