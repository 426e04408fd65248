<%@ Page Language="C#" Inherits="DravaTor.ConnectionError" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body>
<asp:Literal id="l" runat="server" />
</body>
</html>
