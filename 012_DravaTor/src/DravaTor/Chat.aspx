<%@ Page Language="C#" Inherits="DravaTor.Chat" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td></tr>
<tr><td><asp:ImageButton id="ibDelete" runat="server" ImageUrl="Images/Delete.gif" AlternateText="x" /> <asp:ImageButton id="ibDelete2" runat="server" ImageUrl="Images/Delete.gif" AlternateText="x" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Literal id="l" runat="server" /></td></tr>
</table>
</form>
</body>
</html>
