<%@ Page Language="C#" Inherits="DravaTor.Gallery.Default" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<asp:Literal id="h2" runat="server" />
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
