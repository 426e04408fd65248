<%@ Control Language="C#" Inherits="DravaTor._Email" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="HtmlGrid" Src="HtmlGrid.ascx" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td><td></td></tr>
<tr>
<td style="padding-right: 0px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td width="100%">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td><td align="right"><asp:Literal id="lCount" runat="server" /></td></tr>
<tr><td><asp:HyperLink id="hlNew" runat="server" Text="+" /> <asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /> <asp:ImageButton id="ibRefresh" runat="server" AlternateText="o" /> <asp:HyperLink id="hlSearch" runat="server" NavigateUrl="javascript:" /> <asp:HyperLink id="hlCustomise" runat="server" NavigateUrl="javascript:" /></td><td></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<table id="SearchTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Literal id="lSearch" runat="server" /></td><td><asp:TextBox id="tbSearch" runat="server" /></td><td><asp:Button id="btSearch" runat="server" /></td><td><asp:Button id="btCancelSearch" runat="server" /></td></tr>
</table>
</td>
</tr>
<tr><td><uc:HtmlGrid id="dg" runat="server" /><asp:Literal id="l" runat="server" /><input type="hidden" id="hf" runat="server" /></td></tr>
<tr>
<td>
<table id="DateTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><span id="from" runat="server"></span></td><td><uc:DatePicker id="d1" runat="server" /></td><td><span id="to" runat="server"></span></td><td><uc:DatePicker id="d2" runat="server" /></td><td><asp:DropDownList id="period" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="2">
<tr>
<td><asp:ImageButton id="imfp" runat="server" AlternateText="|&lt;" /></td>
<td><asp:ImageButton id="impp" runat="server" AlternateText="&lt;" /></td>
<td><asp:Literal id="lPage" runat="server" /></td>
<td><asp:ImageButton id="imnp" runat="server" AlternateText="&gt;" /></td>
<td><asp:ImageButton id="imlp" runat="server" AlternateText="&gt;|" /></td>
<td><asp:DropDownList id="rpp" runat="server" /></td>
</tr>
</table>
</td>
</tr>
</table>
</td>
</tr>
</table>
</td>
</tr>
</table>
<div style="display:none"><asp:Literal id="query" runat="server" /><asp:Button id="btRefresh" runat="server" /></div>
<asp:Literal id="lJavaScript" runat="server" />
