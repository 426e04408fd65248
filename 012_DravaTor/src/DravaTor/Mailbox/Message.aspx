<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Message" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
</head>
<frameset rows="200,*" frameBorder="0" frameSpacing="0">
<frame name="header" src="Header.aspx" frameBorder="0" noResize scrolling="no">
<frame name="body" src="Body.aspx" frameBorder="0" noResize>
</frameset>
</html>
