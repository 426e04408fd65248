<%@ Page Language="C#" Inherits="DravaTor.Register" AutoEventWireup="false" %>
<html>
<head>
<title>Register</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Dialog" onload="lo();">
<form runat="server">
<input type="hidden" id="hfHeader" runat="server" />
<asp:Label id="lblMessage" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblCompany" runat="server"></label></td><td><asp:TextBox id="tbCompany" runat="server" CssClass="tb" /><asp:RequiredFieldValidator id="rfvCompany" runat="server" ControlToValidate="tbCompany" Display="None" /></td></tr>
<tr><td><label id="lblEmail" runat="server"></label></td><td><asp:TextBox id="tbEmail" runat="server" CssClass="tb" /><asp:RequiredFieldValidator id="rfvEmail" runat="server" ControlToValidate="tbEmail" Display="None" /><asp:RegularExpressionValidator id="revEmail" runat="server" ControlToValidate="tbEmail" Display="None" ValidationExpression="\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*" /></td></tr>
<tr><td><label id="lblProductKey" runat="server"></label></td><td><asp:TextBox id="tbProductKey" runat="server" CssClass="tb" /></td></tr>
<tr><td><label id="lblLicenceKey" runat="server"></label></td><td><asp:TextBox id="tbLicenceKey" runat="server" CssClass="tb" ReadOnly="true" /></td></tr>
<tr><td><h4 id="h" runat="server"></h4></td><td></td></tr>
<tr><td colspan="2"><label id="lbl2" runat="server"></label><input type="file" id="file" runat="server" /> <asp:Literal id="lUpload" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lblLicenceKey2" runat="server"></label></td><td><asp:TextBox id="tbLicenceKey2" runat="server" CssClass="tb" TextMode="MultiLine" Rows="5" ReadOnly="true" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="0"><tr><td></td></tr></table>
</td>
</tr>
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Button id="btCreateRequest" runat="server" CssClass="bt" /> <asp:Button id="btUpload" runat="server" CssClass="bt" CausesValidation="false" /> <asp:Button id="btActivate" runat="server" CssClass="bt" CausesValidation="false" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Label id="lblHeaderJavaScript" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowMessageBox="true" ShowSummary="false" />
<asp:Literal id="vsjs" runat="server" />
<asp:Literal id="js" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
