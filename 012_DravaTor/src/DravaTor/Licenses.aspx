<%@ Page Language="C#" Inherits="DravaTor.Licenses" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
</head>
<body class="Main">
<form runat="server">
<asp:Label id="lbl" runat="server" />
</form>
</body>
</html>
