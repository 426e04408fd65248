<%@ Page Language="C#" Inherits="DravaTor.Links" AutoEventWireup="false" %>
<html>
<head>
<title>Links</title>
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
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Literal id="lLinks" runat="server" /></td></tr>
<tr>
<td>
<div id="div0" runat="server">
<div id="div" runat="server">
<asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" />
<asp:HyperLink id="hlSortOrder" runat="server" NavigateUrl="javascript:" Text="^v" />
<asp:ImageButton id="btSynchronize" runat="server" ImageUrl="Images/Synchronize.gif" AlternateText="&lt;&gt;" />
</div>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><table id="t" runat="server" url='<%# DataBinder.Eval(Container.DataItem, "id") %>' cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /></td></tr></table></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</div>
</td>
</tr>
</table>
<table cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Literal id="lServers" runat="server" /></td></tr>
<tr>
<td>
<div id="div02" runat="server">
<div id="div2" runat="server">
<asp:HyperLink id="hlNew2" runat="server" NavigateUrl="javascript:" Text="+" />
</div>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<asp:DataGrid id="dg2" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><table id="t" runat="server" url='<%# DataBinder.Eval(Container.DataItem, "id") %>' cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /></td></tr></table></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
</table>
</div>
</td>
</tr>
</table>
</td>
</tr>
</table>
</td>
</tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
