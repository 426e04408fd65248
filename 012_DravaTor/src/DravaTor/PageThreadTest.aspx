<%@ Page Language="C#" Inherits="DravaTor.ThreadTest" AutoEventWireup="false" %>
<html>
<head>
<title>Thread test</title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
</head>
<body class="Main">
<form runat="server">
<table id="Table2" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:TextBox id="tb" runat="server" CssClass="tb" /></td><td><asp:CheckBox id="chb" runat="server" Text="SQL" /></td><td><asp:Button id="bt" runat="server" CssClass="bt" Text="Run" /></td></tr>
</table>
<asp:Label id="lbl" runat="server" />
</form>
</body>
</html>
