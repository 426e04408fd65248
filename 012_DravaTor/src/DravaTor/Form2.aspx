<%@ Page Language="C#" Inherits="DravaTor.Form2" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
<asp:Literal id="style" runat="server" />
</head>
<body class="Main">
<form runat="server">
<asp:ValidationSummary id="vs" runat="server" ShowMessageBox="true" ShowSummary="false" /><asp:Literal id="vsjs" runat="server" />
<asp:PlaceHolder id="ph" runat="server" />
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><div class="f0"></div></td><td><div class="f1"></div></td><td></td></tr>
<tr><td></td><td></td><td class="fmt"><asp:Button id="btSave" runat="server" CssClass="bt" /></td><td></td></tr>
<tr><td></td><td></td><td class="fmt"><asp:Label id="lblWait" runat="server" /></td><td></td></tr>
</table>
<asp:TextBox id="tb" runat="server" Visible="false" /><asp:RequiredFieldValidator id="rfv" runat="server" ControlToValidate="tb" Visible="false" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
