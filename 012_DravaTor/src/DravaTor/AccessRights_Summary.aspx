<%@ Page Language="C#" Inherits="DravaTor.AccessRights_Summary" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><h4 id="h4" runat="server"></h4></td></tr>
<tr><td><asp:Literal id="l" runat="server" /></td></tr>
</table>
</form>
</body>
</html>
