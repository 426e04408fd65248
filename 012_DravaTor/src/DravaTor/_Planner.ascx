<%@ Control Language="C#" Inherits="DravaTor._Planner" AutoEventWireup="false" %>
<%@ Register TagPrefix="wp" Namespace="BRIRENEX.WebPlanner" Assembly="DravaTor" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td><asp:Literal id="f0" runat="server" /></td></tr>
<tr>
<td style="padding-right: 0px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td width="100%">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td><td class="MenuTitleTD" align="right"><asp:DropDownList id="rpp" runat="server" /></td></tr>
<tr>
<td><asp:ImageButton id="ibRefresh" runat="server" AlternateText="o" /> <asp:HyperLink id="hl" runat="server" Target="_blank" Text="..." /> <asp:ImageButton id="ibDataSource" runat="server" AlternateText="=" /> <asp:LinkButton id="lbtType0" runat="server" /> <asp:LinkButton id="lbtType1" runat="server" /></td>
<td align="right"><asp:LinkButton id="lbtPrev" runat="server" /> <asp:DropDownList id="prev" runat="server" /> <asp:LinkButton id="lbtToday" runat="server" /> <asp:DropDownList id="next" runat="server" /> <asp:LinkButton id="lbtNext" runat="server" /></td>
</tr>
</table>
</td>
</tr>
<tr>
<td>
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><ItemTemplate><label id="lbl" runat="server" InnerHtml='<%# DataBinder.Eval(Container.DataItem, "name") %>' /> <asp:DropDownList id="ddl" runat="server" /> </ItemTemplate></asp:DataList>
<asp:CheckBoxList id="chbResources" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow" AutoPostBack="True" />
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /><wp:WebPlanner id="p" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<div style="display:none"><asp:Label id="lblResource" runat="server" /><asp:Literal id="lFilters" runat="server" /><asp:Button id="btRefresh" runat="server" /><wp:DayController id="dc" runat="server" DayMapping="MultiResource" /><wp:DayPeriodController id="dpc" runat="server" /></div>
<asp:Literal id="lJavaScript" runat="server" />
