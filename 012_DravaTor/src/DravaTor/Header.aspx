<%@ Page Language="C#" Inherits="DravaTor.Header" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Header" onload="lo();">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td><img id="im" runat="server" alt="" /></td>
<td><asp:Label id="lblName" runat="server" /></td>
<td><asp:Label id="lblUser" runat="server" /> <asp:Label id="lblChat" runat="server" /></td>
<td><asp:Label id="lblDate" runat="server" /> <asp:HyperLink id="hlLogout" runat="server" /></td>
</tr>
<tr>
<td colspan="4">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
<ItemTemplate><asp:Label id="s" runat="server"> | </asp:Label><asp:HyperLink id="hl" runat="server" NavigateUrl='<%# "Header.aspx?appgroup=" + DataBinder.Eval(Container.DataItem, "id") %>' Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /></ItemTemplate>
</asp:DataList><asp:Literal id="hs1" runat="server" />
</td>
<td width="100%"></td>
<td>
<asp:Literal id="hs2" runat="server" /><asp:HyperLink id="hlTools" runat="server" NavigateUrl="javascript:" />
<div id="div" runat="server" style="display:none">
<asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" />
<asp:HyperLink id="hlImport" runat="server" NavigateUrl="javascript:" Text="&lt;" />
<asp:HyperLink id="hlSortOrder" runat="server" NavigateUrl="javascript:" Text="&#8597;" />
</div>
</td>
</tr>
</table>
</td>
</tr>
</table>
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
