<%@ Control Language="C#" Inherits="DravaTor._Chart" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<%@ Register TagPrefix="dc" Namespace="Dundas.Charting.WebControl" Assembly="Dundas.Charting.WebControl" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td></td>
<td>
<h4 id="title" runat="server"></h4>
<table id="DateTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><span id="from" runat="server"></span></td><td><uc:DatePicker id="d1" runat="server" /></td><td><span id="to" runat="server"></span></td><td><uc:DatePicker id="d2" runat="server" /></td><td><asp:DropDownList id="period" runat="server" CssClass="ddl" /></td></tr>
</table>
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Table"><ItemTemplate><label id="lbl" runat="server"></label><br><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /></ItemTemplate></asp:DataList>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0"><tr><td></td><td><asp:DropDownList id="ddl1" runat="server" CssClass="ddl" /></td><td><asp:DropDownList id="ddl2" runat="server" CssClass="ddl" /></td></tr></table>
<dc:Chart id="ch" runat="server" ImageUrl="Images/Charts/ChartPic_#SEQ(300,3)" />
<asp:DataList id="series" runat="server" RepeatDirection="Horizontal"><ItemTemplate><img id="im" runat="server" src="Images/1x1.gif" width="10" height="10" alt="" /><asp:CheckBox id="chb" runat="server" CssClass="chb" /></ItemTemplate></asp:DataList>
<asp:Label id="lblMessage" runat="server" /><input type="hidden" id="hf" runat="server" /><asp:Button id="bt" runat="server" style="display:none" /><asp:Literal id="l" runat="server" /><asp:Literal id="lFilters" runat="server" Visible="false" />
</td>
</tr>
</table>
