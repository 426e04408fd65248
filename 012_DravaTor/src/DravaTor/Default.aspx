<%@ Page Language="C#" Inherits="DravaTor.Default" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
<asp:Literal id="l" runat="server" />
</head>
<asp:Literal id="frameset" runat="server" />
</html>
