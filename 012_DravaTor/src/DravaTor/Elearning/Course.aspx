<%@ Page Language="C#" Inherits="DravaTor.Elearning.Course" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
<asp:Literal id="style" runat="server" />
</head>
<body class="Main"><asp:Literal id="onload" runat="server" />
<form id="Default" runat="server">
<asp:Literal id="sound" runat="server" />
<asp:Literal id="images" runat="server" />
<asp:Literal id="header" runat="server" />
<asp:Literal id="content" runat="server" />
<div id="footer" runat="server"><a id="hl1" runat="server" href="javascript:"><img id="imPrevious" runat="server" src="../Images/1x1.gif" alt="" /></a><asp:Button id="btPrevious" runat="server" /> <a id="hl2" runat="server" href="javascript:"><img id="imNext" runat="server" src="../Images/1x1.gif" alt="" /></a><asp:Button id="btNext" runat="server" /></div>
</form>
</body>
</html>
