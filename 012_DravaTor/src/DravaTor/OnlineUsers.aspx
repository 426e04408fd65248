<%@ Page Language="C#" Inherits="DravaTor.OnlineUsers" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
<asp:Literal id="style" runat="server" />
</head>
<body class="Main">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="SearchTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Literal id="lSearch" runat="server" /></td><td><asp:TextBox id="tbSearch" runat="server" /></td><td><asp:Button id="btSearch" runat="server" /></td><td><asp:Button id="btCancelSearch" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Literal id="l" runat="server" /><asp:LinkButton id="lbt" runat="server" /></td></tr>
<tr><td><asp:Button id="btMessage" runat="server" /> <asp:Button id="btRefresh" runat="server" /> <asp:Button id="bt" runat="server" /></td></tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
