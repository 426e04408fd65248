<%@ Page Language="C#" Inherits="DravaTor.Logout" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body>
<form runat="server">
<table id="Table1" runat="server">
<tr><td><asp:Label id="lbl" runat="server" /></td></tr>
<tr><td><asp:Button id="bt" runat="server" /></td></tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
