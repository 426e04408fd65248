<%@ Page Language="C#" Inherits="DravaTor.Confirm" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Dialog">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="8">
<tr><td valign="top"><img id="im" runat="server" src="Images/Question.gif" alt="" /></td><td><asp:Label id="lbl" runat="server" /></td></tr>
<tr><td colspan="2" align="center"><asp:Button id="btYes" runat="server" CssClass="bt" /> <asp:Button id="btNo" runat="server" CssClass="bt" /></td></tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
