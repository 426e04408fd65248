<%@ Page Language="C#" Inherits="DravaTor.Mailbox.AddressBook" AutoEventWireup="false" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<div id="div" runat="server"><img id="im" runat="server" src="../Images/Wait.gif" style="display:none" alt="" /></div>
<asp:Literal id="lTitle" runat="server" />
<table id="PickerTable" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td><td align="right"><asp:Literal id="lCount" runat="server" /></td></tr>
<tr><td><asp:ImageButton id="ibRefresh" runat="server" ImageUrl="../Images/Refresh.gif" AlternateText="o" /> <asp:HyperLink id="hlSearch" runat="server" NavigateUrl="javascript:" /></td><td></td></tr>
</table>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td></tr>
<tr>
<td>
<table id="SearchTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Literal id="lSearch" runat="server" /></td><td><asp:TextBox id="tbSearch" runat="server" /></td><td><asp:Button id="btSearch" runat="server" /></td><td><asp:Button id="btCancelSearch" runat="server" /></td><td><asp:Button id="btSelect" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" AllowPaging="True" CellSpacing="0" CellPadding="2" Width="100%">
<PagerStyle Visible="False" />
<Columns>
<asp:TemplateColumn />
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt1" runat="server" /> <input type="checkbox" id="chb1" runat="server" /><br><asp:DropDownList id="ddl1" runat="server" Visible="False" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt2" runat="server" /> <input type="checkbox" id="chb2" runat="server" /><br><asp:DropDownList id="ddl2" runat="server" Visible="False" /></HeaderTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
<tr><td><asp:Literal id="lNoEntry" runat="server" /></td></tr>
<tr>
<td>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="2">
<tr>
<td><asp:ImageButton id="imfp" runat="server" ImageUrl="../Images/FirstPage.gif" AlternateText="|&lt;" /></td>
<td><asp:ImageButton id="impp" runat="server" ImageUrl="../Images/PreviousPage.gif" AlternateText="&lt;" /></td>
<td><asp:Literal id="lPage" runat="server" /></td>
<td><asp:ImageButton id="imnp" runat="server" ImageUrl="../Images/NextPage.gif" AlternateText="&gt;" /></td>
<td><asp:ImageButton id="imlp" runat="server" ImageUrl="../Images/LastPage.gif" AlternateText="&gt;|" /></td>
<td><asp:DropDownList id="rpp" runat="server" AutoPostBack="True" /></td>
</tr>
</table>
</td>
</tr>
</table>
</td>
</tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hfDetail" runat="server" />
<div style="display:none"><asp:Button id="btDetail" runat="server" /><asp:Button id="btRefresh" runat="server" /></div>
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
