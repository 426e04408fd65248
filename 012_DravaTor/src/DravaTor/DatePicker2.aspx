<%@ Page Language="C#" Inherits="DravaTor.DatePicker2" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="ComboBox.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Calendar id="c" runat="server" Width="100%" /></td></tr>
<tr>
<td>
<table cellspacing="0" cellpadding="0">
<tr><td><label id="lblDate" runat="server" /></td><td><asp:TextBox id="tb" runat="server" Width="80" /></td><td><label id="lblTime" runat="server" /></td><td><uc:ComboBox id="cb" runat="server" /></td><td><asp:Button id="bt" runat="server" Text="OK" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hf" runat="server" />
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
