<%@ Page Language="C#" Inherits="DravaTor.Templates.Print" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body>
<form runat="server">
<table id="Table1" runat="server"><tr><td><asp:Label id="lblErrorCZ" runat="server" /></td></tr></table>
<table id="Table2" runat="server"><tr><td><asp:Label id="lblErrorEN" runat="server" /></td></tr></table>
<table id="Table3" runat="server"><tr><td><asp:Label id="lblErrorDE" runat="server" /></td></tr></table>
<table id="Table4" runat="server"><tr><td><asp:Label id="lblModele1" runat="server" /><asp:Label id="lblErrorFR" runat="server" /><asp:Label id="lblModele2" runat="server" /></td></tr></table>
</form>
</body>
</html>
