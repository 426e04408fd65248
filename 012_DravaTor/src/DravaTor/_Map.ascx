<%@ Control Language="C#" Inherits="DravaTor._Map" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td></td>
<td>
<table id="DateTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><span id="from" runat="server"></span></td><td><uc:DatePicker id="d1" runat="server" /></td><td><span id="to" runat="server"></span></td><td><uc:DatePicker id="d2" runat="server" /></td><td><asp:DropDownList id="period" runat="server" CssClass="ddl" /></td></tr>
</table>
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Table"><ItemTemplate><label id="lbl" runat="server"></label><br><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /></ItemTemplate></asp:DataList>
<asp:Literal id="l1" runat="server" /><asp:Literal id="l" runat="server" /><asp:Button id="btRefresh" runat="server" style="display:none" />
</td>
</tr>
</table>
