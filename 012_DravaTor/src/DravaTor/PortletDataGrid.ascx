<%@ Control Language="C#" Inherits="DravaTor.PortletDataGrid" AutoEventWireup="false" %>
<table id="t0" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="t1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="t2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td></tr>
<tr><td><asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" /> <asp:HyperLink id="hlCustomise" runat="server" NavigateUrl="javascript:" Text="..." /> <asp:ImageButton id="ibRefresh" runat="server" AlternateText="o" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<PagerStyle Visible="False" />
<Columns>
<asp:TemplateColumn><ItemTemplate><table cellspacing="0" cellpadding="0"><tr><asp:Literal id="div" runat="server" /><td><a id="a" runat="server" href="javascript:"><img src="Images/Glass.gif" width="13" height="12" border="0" alt=""></a></td><asp:Literal id="div2" runat="server" /></tr></table></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn SortExpression="c1" />
<asp:TemplateColumn SortExpression="c2" />
<asp:TemplateColumn SortExpression="c3" />
<asp:TemplateColumn SortExpression="c4" />
<asp:TemplateColumn SortExpression="c5" />
<asp:TemplateColumn SortExpression="c6" />
<asp:TemplateColumn SortExpression="c7" />
<asp:TemplateColumn SortExpression="c8" />
<asp:TemplateColumn SortExpression="c9" />
<asp:TemplateColumn SortExpression="c10" />
<asp:TemplateColumn SortExpression="c11" />
<asp:TemplateColumn SortExpression="c12" />
<asp:TemplateColumn SortExpression="c13" />
<asp:TemplateColumn SortExpression="c14" />
<asp:TemplateColumn SortExpression="c15" />
<asp:TemplateColumn SortExpression="c16" />
<asp:TemplateColumn SortExpression="c17" />
<asp:TemplateColumn SortExpression="c18" />
<asp:TemplateColumn SortExpression="c19" />
<asp:TemplateColumn SortExpression="c20" />
</Columns>
</asp:DataGrid>
<asp:DataGrid id="dg2" runat="server" AutoGenerateColumns="False" ShowHeader="False" Visible="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><table cellspacing="0" cellpadding="0"><tr><asp:Literal id="div" runat="server" /><td><a id="a" runat="server" href="javascript:"><img src="Images/Glass.gif" width="13" height="12" border="0" alt=""></a></td><asp:Literal id="div2" runat="server" /></tr></table></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn />
<asp:TemplateColumn />
</Columns>
</asp:DataGrid>
<asp:Literal id="l" runat="server" />
</td>
</tr>
<tr><td><asp:Literal id="lNoEntry" runat="server" /></td></tr>
<tr><td><asp:Literal id="lPage" runat="server" /> <asp:ImageButton id="imfp" runat="server" AlternateText="|&lt;" /> <asp:ImageButton id="impp" runat="server" AlternateText="&lt;" /> <asp:ImageButton id="imnp" runat="server" AlternateText="&gt;" /> <asp:ImageButton id="imlp" runat="server" AlternateText="&gt;|" /> <asp:DropDownList id="rpp" runat="server" AutoPostBack="True" /> <asp:Literal id="lCount" runat="server" /></td></tr>
</table>
</td>
<td class="ShadowRight"></td>
</tr>
<tr><td class="ShadowBottom"></td><td></td></tr>
</table>
