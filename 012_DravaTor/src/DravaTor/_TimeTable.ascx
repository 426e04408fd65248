<%@ Control Language="C#" Inherits="DravaTor._TimeTable" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td><td></td></tr>
<tr>
<td style="padding-right: 0px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td><asp:Literal id="f0" runat="server" /></td>
<td width="100%">
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow"><ItemTemplate><label id="lbl" runat="server" InnerHtml='<%# DataBinder.Eval(Container.DataItem, "name") %>' /> <asp:DropDownList id="ddl" runat="server" /> </ItemTemplate></asp:DataList>
<table id="DateTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="from" runat="server"></span></td><td><uc:DatePicker id="d1" runat="server" /></td><td><span id="to" runat="server"></span></td><td><uc:DatePicker id="d2" runat="server" /></td><td><asp:DropDownList id="period" runat="server" /></td></tr>
</table>
<asp:Literal id="l1" runat="server" />
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td><td class="MenuTitleTD" align="right"><asp:Literal id="lCount" runat="server" /></td></tr>
<tr><td><asp:ImageButton id="ibRefresh" runat="server" AlternateText="o" /> <asp:HyperLink id="hl" runat="server" Target="_blank" Text="..." /></td><td align="right"><asp:LinkButton id="lbtDay" runat="server" /> <asp:LinkButton id="lbtWeek" runat="server" /> <asp:LinkButton id="lbtMonth" runat="server" /> <asp:LinkButton id="lbtYear" runat="server" /></td></tr>
</table>
<asp:Literal id="l2" runat="server" />
</td>
</tr>
</table>
<div style="display:none"><input type="hidden" id="hf" runat="server" /><input type="hidden" id="hf2" runat="server" /><asp:Button id="btRefresh" runat="server" /><asp:Literal id="lFilters" runat="server" /></div>
<asp:Literal id="l" runat="server" />
