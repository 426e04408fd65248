<%@ Control Language="C#" Inherits="DravaTor._Calendar" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<%@ Register TagPrefix="mc" Namespace="Mediachase.Web.UI.WebControls" Assembly="Mediachase.Web.UI.WebControls" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td><td></td></tr>
<tr>
<td style="padding-right: 0px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td><asp:Literal id="f0" runat="server" /></td>
<td width="100%">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td><td class="MenuTitleTD"></td></tr>
<tr><td><asp:ImageButton id="ibRefresh" runat="server" AlternateText="o" /> <asp:HyperLink id="hl" runat="server" Target="_blank" Text="..." /></td><td></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<uc:MultiListBox id="mlb" runat="server" />
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><ItemTemplate><label id="lbl" runat="server" InnerHtml='<%# DataBinder.Eval(Container.DataItem, "name") %>' /> <asp:DropDownList id="ddl" runat="server" /> </ItemTemplate></asp:DataList>
</td>
</tr>
<tr>
<td>
<asp:LinkButton id="lbtYear" runat="server" /> <asp:LinkButton id="lbtMonth" runat="server" /> <asp:LinkButton id="lbtWeek" runat="server" /> <asp:LinkButton id="lbtWeek2" runat="server" /> <asp:LinkButton id="lbtDay" runat="server" /> <asp:LinkButton id="lbtGantt" runat="server" />
&nbsp; <asp:LinkButton id="lbtPrev" runat="server" Text="&lt;&lt;&lt;" /> <asp:LinkButton id="lbtToday" runat="server" /> <asp:LinkButton id="lbtNext" runat="server" Text="&gt;&gt;&gt;" /> <asp:DropDownList id="next" runat="server" AutoPostBack="True" />
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /><mc:Calendar id="c" runat="server" /></td></tr>
<tr><td><asp:LinkButton id="lbtPrev2" runat="server" Text="&lt;&lt;&lt;" /> <asp:LinkButton id="lbtToday2" runat="server" /> <asp:LinkButton id="lbtNext2" runat="server" Text="&gt;&gt;&gt;" /></td></tr>
</table>
</td>
</tr>
</table>
<div style="display:none"><input type="hidden" id="hf" runat="server" /><asp:Button id="bt" runat="server" /><asp:Literal id="lFilters" runat="server" /></div>
<asp:Literal id="l" runat="server" />
