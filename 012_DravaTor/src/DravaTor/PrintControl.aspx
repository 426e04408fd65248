<%@ Page Language="C#" Inherits="DravaTor.PrintControl" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body>
<form runat="server">
<asp:PlaceHolder id="ph" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
