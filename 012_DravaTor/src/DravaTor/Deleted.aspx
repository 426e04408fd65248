<%@ Page Language="C#" Inherits="DravaTor.Deleted" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
</head>
<body class="Main">
<asp:Literal id="l" runat="server" />
</body>
</html>
