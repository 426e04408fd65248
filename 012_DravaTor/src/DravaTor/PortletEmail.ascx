<%@ Control Language="C#" Inherits="DravaTor.PortletEmail" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="HtmlGrid" Src="HtmlGrid.ascx" %>
<table id="t0" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="t1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td>
<table id="t2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td></tr>
<tr><td><asp:HyperLink id="hlNew" runat="server" Text="+" /> <asp:ImageButton id="ibDelete" runat="server" AlternateText="x" /> <asp:ImageButton id="ibRefresh" runat="server" AlternateText="o" /></td></tr>
</table>
</td>
</tr>
<tr><td><uc:HtmlGrid id="dg" runat="server" /><asp:Literal id="l" runat="server" /><input type="hidden" id="hf" runat="server" /></td></tr>
<tr><td><asp:Literal id="lPage" runat="server" /> <asp:ImageButton id="imfp" runat="server" AlternateText="|&lt;" /> <asp:ImageButton id="impp" runat="server" AlternateText="&lt;" /> <asp:ImageButton id="imnp" runat="server" AlternateText="&gt;" /> <asp:ImageButton id="imlp" runat="server" AlternateText="&gt;|" /> <asp:DropDownList id="rpp" runat="server" /> <asp:Literal id="lCount" runat="server" /><asp:Button id="btRefresh" runat="server" style="display:none" /></td></tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
</td>
<td class="ShadowRight"></td>
</tr>
<tr><td class="ShadowBottom"></td><td></td></tr>
</table>
