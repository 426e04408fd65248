<%@ Control Language="C#" Inherits="DravaTor._DataGrid2" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="HtmlGrid" Src="HtmlGrid.ascx" %>
<asp:Literal id="snap" runat="server" /><table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td><asp:Literal id="f0" runat="server" Text='<div class="f0"></div>' /></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td><span id="lbl" runat="server"></span></td>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr><td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="gt"><h4 id="h4" runat="server"></h4></td><td class="gt" align="right"><asp:Literal id="lCount" runat="server" /></td></tr>
<tr><td class="gt" colspan="2"><table id="Table3" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:ImageButton id="ibExcel" runat="server" ImageUrl="Images/DataGrid/Excel.gif" AlternateText="X" CssClass="mi" /></td><td><asp:ImageButton id="ibDataSource" runat="server" ImageUrl="Images/DataGrid/DataSource.gif" AlternateText="D" CssClass="mi" /></td><td><asp:ImageButton id="ibRefresh" runat="server" ImageUrl="Images/DataGrid/Refresh.gif" AlternateText="R" CssClass="mi" /></td></tr></table></td></tr>
</table>
<table id="DateTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><span id="from" runat="server"></span></td><td><uc:DatePicker id="d1" runat="server" /></td><td><span id="to" runat="server"></span></td><td><uc:DatePicker id="d2" runat="server" /></td><td><asp:DropDownList id="period" runat="server" CssClass="ddl" /></td></tr>
</table>
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Table"><ItemTemplate><label id="lbl" runat="server"></label><br><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /></ItemTemplate></asp:DataList>
</td></tr>
<tr><td><uc:HtmlGrid id="dg" runat="server" /><asp:Literal id="l" runat="server" /><asp:Literal id="lXml" runat="server" /><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr><td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:ImageButton id="imfp" runat="server" AlternateText="|&lt;" /><asp:ImageButton id="impp" runat="server" AlternateText="&lt;&lt;" /><asp:ImageButton id="imnp" runat="server" AlternateText="&gt;&gt;" /><asp:ImageButton id="imlp" runat="server" AlternateText="&gt;|" /></td><td><asp:Literal id="lPage" runat="server" /></td><td align="right"><asp:DropDownList id="rpp" runat="server" CssClass="ddl" /></td></tr>
</table>
</td></tr>
</table>
</td>
</tr>
</table><asp:Literal id="lFilters" runat="server" Visible="false" /><asp:Button id="btRefresh" runat="server" style="display:none" /><asp:Literal id="snap2" runat="server" />
