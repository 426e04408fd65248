<%@ Control Language="C#" Inherits="DravaTor.MySettings" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Label id="lbl" runat="server" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:LinkButton id="lbtFavorites" runat="server" /></td></tr>
<tr><td><asp:HyperLink id="hlFavorites" runat="server" NavigateUrl="javascript:" /></td></tr>
<tr><td><asp:HyperLink id="hlPortlets" runat="server" NavigateUrl="javascript:" /></td></tr>
</table>
<table id="Table4" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:HyperLink id="hlFavorites1" runat="server" NavigateUrl="javascript:" /></td></tr>
<tr><td><asp:HyperLink id="hlPortlets1" runat="server" NavigateUrl="javascript:" /></td></tr>
</table>
</td>
</tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Label id="lbl2" runat="server" /></td></tr>
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><img id="im" runat="server" src="Images/1x1.gif" width="1" height="1" alt="" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><table id="t" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hl" runat="server" NavigateUrl='<%# "Apps.aspx?appgroup=" + DataBinder.Eval(Container.DataItem, "appgroup") + "&app=" + DataBinder.Eval(Container.DataItem, "app") + "&viewpage=" + DataBinder.Eval(Container.DataItem, "viewpage") %>' Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /></td></tr></table></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
</table>
<asp:HyperLink id="Hyperlink1" runat="server" Visible="False" />
<asp:HyperLink id="Hyperlink2" runat="server" Visible="False" />
<asp:LinkButton id="LinkButton1" runat="server" Visible="False" />
<asp:Literal id="l" runat="server" />
