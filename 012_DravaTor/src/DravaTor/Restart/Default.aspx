<%@ Page Language="C#" Inherits="DravaTor.Restart.Default" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="../_Title.ascx" %>
<html>
<head>
<title>Restart</title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<uc:Title id="title" runat="server" />
<asp:Label id="lblMessage" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><label id="lPassword" runat="server"></label></td></tr>
<tr><td><asp:TextBox id="tb" runat="server" TextMode="Password" CssClass="tb" /> <asp:Button id="bt" runat="server" CssClass="bt" Text="OK" /></td></tr>
<tr><td><asp:Literal id="lHelp" runat="server" /></td></tr>
</table>
</form>
</body>
</html>
