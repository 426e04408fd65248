<%@ Control Language="C#" Inherits="DravaTor.App_Categories" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="App_ViewPages" Src="App_ViewPages.ascx" %>
<div id="div0" runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td><img id="im" runat="server" src="Images/Plus.gif" alt="" /></td>
<td><table id="tvp" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" /></td></tr></table></td>
</tr>
</table>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><table cellspacing="0" cellpadding="0"><tr><td><img id="im3" runat="server" src="Images/Plus.gif" alt="" /></td><td><table id="t" runat="server" CategoryID='<%# DataBinder.Eval(Container.DataItem, "id") %>' cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /></td></tr></table></td></tr></table><uc:App_ViewPages id="c" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<uc:App_ViewPages id="vp" runat="server" />
<table id="Table3" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="tt" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hlTools" runat="server" NavigateUrl="javascript:" /></td></tr></table>
</td>
</tr>
</table>
</td>
</tr>
</table>
<div id="div" runat="server" style="display:none">
<asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" />
<asp:HyperLink id="hlSortOrder" runat="server" NavigateUrl="javascript:" Text="^v" />
<asp:HyperLink id="hlNew2" runat="server" NavigateUrl="javascript:" Text="+" />
<asp:HyperLink id="hlSortOrder2" runat="server" NavigateUrl="javascript:" Text="^v" />
</div>
</div>
