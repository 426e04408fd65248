<%@ Page Language="C#" Inherits="DravaTor.Mailbox.NewMessage" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
<asp:Literal id="style" runat="server" />
</head>
<body class="Main">
<form runat="server">
<div id="div" runat="server"><img id="im" runat="server" src="../Images/Wait.gif" style="display:none" alt="" /></div>
<input type="hidden" id="hfScrollX" runat="server" /><input type="hidden" id="hfScrollY" runat="server" />
<asp:ValidationSummary id="vs" runat="server" /><asp:Literal id="vsjs" runat="server" />
<asp:PlaceHolder id="ph" runat="server" />
<div style="display:none"><asp:Literal id="lDefaultValues" runat="server" /></div>
<asp:Literal id="lSubmit" runat="server" /><asp:Literal id="js" runat="server" /><asp:Literal id="l" runat="server" />
</form>
</body>
</html>
