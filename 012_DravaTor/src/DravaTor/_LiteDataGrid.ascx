<%@ Control Language="C#" Inherits="DravaTor._LiteDataGrid" AutoEventWireup="false" %>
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
<tr><td class="gt" colspan="2"><table id="Table4" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hlSortOrder" runat="server" NavigateUrl="javascript:" Text="#" CssClass="mi" /></td><td><asp:ImageButton id="ibDataSource" runat="server" ImageUrl="Images/DataGrid/DataSource.gif" AlternateText="D" CssClass="mi" /></td><td><asp:ImageButton id="ibRefresh" runat="server" ImageUrl="Images/DataGrid/Refresh.gif" AlternateText="R" CssClass="mi" /></td></tr></table></td></tr>
</table>
</td></tr>
<tr><td><uc:HtmlGrid id="dg" runat="server" /><asp:Literal id="html" runat="server" /><asp:Literal id="l" runat="server" /><asp:Literal id="lXml" runat="server" /><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr><td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:ImageButton id="imfp" runat="server" AlternateText="|&lt;" /><asp:ImageButton id="impp" runat="server" AlternateText="&lt;&lt;" /><asp:ImageButton id="imnp" runat="server" AlternateText="&gt;&gt;" /><asp:ImageButton id="imlp" runat="server" AlternateText="&gt;|" /></td><td><asp:Literal id="lPage" runat="server" /></td><td align="right"><asp:DropDownList id="rpp" runat="server" CssClass="ddl" /></td></tr>
</table>
</td></tr>
</table>
</td>
</tr>
</table><asp:Button id="btRefresh" runat="server" style="display:none" /><asp:Literal id="lJavaScript" runat="server" /><asp:Literal id="snap2" runat="server" />
