<%@ Page Language="C#" Inherits="DravaTor.App_Page" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="App_Forms" Src="App_Forms.ascx" %>
<%@ Register TagPrefix="uc" TagName="App_Categories" Src="App_Categories.ascx" %>
<%@ Register TagPrefix="uc" TagName="App_Tools" Src="App_Tools.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Menu">
<form runat="server">
<table id="MainTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Literal id="lBack" runat="server" /></td></tr>
<tr>
<td>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Literal id="lApp" runat="server" /></td></tr>
<tr><td><uc:App_Tools id="t" runat="server" /></td></tr>
</table>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Literal id="lForms" runat="server" /></td></tr>
<tr><td><uc:App_Forms id="f" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Literal id="lViewPages" runat="server" /></td></tr>
<tr><td><uc:App_Categories id="c" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Literal id="lImages" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
