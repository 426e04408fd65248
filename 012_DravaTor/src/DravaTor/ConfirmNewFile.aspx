<%@ Page Language="C#" Inherits="DravaTor.ConfirmNewFile" AutoEventWireup="false" %>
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
<tr><td><img id="im" runat="server" src="Images/1x1.gif" alt="" /></td><td><label id="lblName" runat="server"></label> <asp:TextBox id="tb" runat="server" /></td></tr>
<tr><td></td><td><label id="lblType" runat="server"></label><asp:Literal id="l" runat="server" /></td></tr>
<tr><td></td><td><label id="lblTemplates" runat="server"></label><asp:Literal id="l2" runat="server" /><asp:DropDownList id="ddl" runat="server" /><asp:Literal id="l3" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Button id="btOK" runat="server" Text="OK" /> <asp:Button id="btCancel" runat="server" /></td></tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
