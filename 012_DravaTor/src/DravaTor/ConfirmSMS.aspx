<%@ Page Language="C#" Inherits="DravaTor.ConfirmSMS" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="4">
<tr><td><img id="im" runat="server" src="Images/1x1.gif" alt="" /></td><td><label id="lblMessage" runat="server"></label><br><asp:Label id="lbl" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="4">
<tr><td><asp:Image id="im2" runat="server" AlternateText="" /></td></tr>
<tr><td><label id="lblCode" runat="server"></label> <asp:TextBox id="tb" runat="server" /></td></tr>
</table>
<asp:Literal id="l2" runat="server" />
</td>
</tr>
<tr><td><asp:Button id="btOK" runat="server" Text="OK" /> <asp:Button id="btCancel" runat="server" /></td></tr>
</table>
<asp:Literal id="qs" runat="server" Visible="False" /><asp:Literal id="set1" runat="server" Visible="False" /><asp:Literal id="set2" runat="server" Visible="False" />
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
