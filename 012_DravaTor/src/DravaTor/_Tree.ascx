<%@ Control Language="C#" Inherits="DravaTor._Tree" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td></td>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr>
<td valign="top">
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="gt"><h4 id="h4" runat="server"></h4></td><td class="gt" align="right"><asp:Literal id="lCount" runat="server" /></td></tr>
<tr><td class="gt" colspan="2"><table cellspacing="0" cellpadding="0"><tr><td><asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" CssClass="mi" /></td><td><asp:HyperLink id="hlOpen" runat="server" NavigateUrl="javascript:" Text="&gt;" CssClass="mi" /></td><td><asp:HyperLink id="hlSearch" runat="server" NavigateUrl="javascript:" Text="?" CssClass="mi" /></td><td><asp:HyperLink id="hlCustomise" runat="server" NavigateUrl="javascript:" Text="..." CssClass="mi" /></td><td><asp:HyperLink id="hlSortOrder" runat="server" NavigateUrl="javascript:" Text="#" CssClass="mi" /></td><td><asp:ImageButton id="ibRefresh" runat="server" ImageUrl="Images/DataGrid/Refresh.gif" AlternateText="R" CssClass="mi" /></td></tr></table></td></tr>
</table>
<asp:DataList id="dl" runat="server" RepeatDirection="Horizontal" RepeatLayout="Table"><ItemTemplate><label id="lbl" runat="server"></label><br><asp:DropDownList id="ddl" runat="server" CssClass="ddl" /></ItemTemplate></asp:DataList>
</td></tr>
<tr><td>
<table id="SearchTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lSearch" runat="server" /></td><td><asp:TextBox id="tbSearch" runat="server" CssClass="tb" /></td><td><asp:Button id="btSearch" runat="server" CssClass="btm4" /><asp:Button id="btCancelSearch" runat="server" CssClass="btm4" /></td></tr>
</table>
<asp:CheckBoxList id="chbs" runat="server" RepeatDirection="Horizontal" CssClass="chbl" />
</td></tr>
<tr><td><asp:Label id="l" runat="server" /></td></tr>
<tr><td>
<table id="Table4" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:ImageButton id="impp" runat="server" ImageUrl="Images/PreviousPage.gif" AlternateText="&lt;&lt;" /><asp:ImageButton id="impr" runat="server" ImageUrl="Images/PreviousRecord.gif" AlternateText="&lt;" /><asp:ImageButton id="imnr" runat="server" ImageUrl="Images/NextRecord.gif" AlternateText="&gt;" /><asp:ImageButton id="imnp" runat="server" ImageUrl="Images/NextPage.gif" AlternateText="&gt;&gt;" /><asp:ImageButton id="imur" runat="server" ImageUrl="Images/Up.gif" AlternateText="^" /><asp:ImageButton id="imdr" runat="server" ImageUrl="Images/Down.gif" AlternateText="v" /></td></tr></table>
</td></tr>
</table>
</td>
<td valign="top">
<table id="TableDetails1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="dit"><asp:Label id="lblDetails1" runat="server" /></td></tr>
<tr><td><asp:Literal id="Detail1" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<table id="TableDetails2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="dit"><asp:Label id="lblDetails2" runat="server" /></td></tr>
<tr><td><asp:Literal id="Detail2" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<div style="display:none"><input type="hidden" id="hf" runat="server" /><input type="hidden" id="hf2" runat="server" /><input type="hidden" id="mi" runat="server" /><input type="hidden" id="ai" runat="server" /><asp:Button id="bt" runat="server" /><asp:Button id="bt2" runat="server" /></div><asp:Literal id="vf" runat="server" Visible="false" /><asp:Literal id="ddjs" runat="server" /><asp:Literal id="lJavaScript" runat="server" />
