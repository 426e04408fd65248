<%@ Control Language="C#" Inherits="DravaTor._DataSet" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="MultiListBox.ascx" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td></td><td></td><td></td></tr>
<tr>
<td style="padding-right: 10px"><a id="a" runat="server" visible="false" href="javascript:">...</a></td>
<td></td>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0">
<tr><td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="gt"><h4 id="h4" runat="server"></h4></td><td class="gt" align="right"><asp:Literal id="lCount" runat="server" /></td></tr>
<tr><td class="gt" colspan="2"><table id="Table3" runat="server" cellspacing="0" cellpadding="0"><tr>
<td><uc:MultiListBox id="mlb" runat="server" /><asp:Button id="bt" runat="server" style="display:none" /></td></tr></table></td></tr>
<tr><td class="gt" colspan="2"><table cellspacing="0" cellpadding="0"><tr>
<td><asp:HyperLink id="hlSearch" runat="server" NavigateUrl="javascript:" Text="?" CssClass="mi" /></td>
<td><asp:HyperLink id="hlCustomise" runat="server" NavigateUrl="javascript:" Text="..." CssClass="mi" /></td>
<td><asp:ImageButton id="ibDataSource" runat="server" ImageUrl="Images/DataGrid/DataSource.gif" AlternateText="D" CssClass="mi" /></td>
<td><asp:ImageButton id="ibRefresh" runat="server" ImageUrl="Images/DataGrid/Refresh.gif" AlternateText="R" CssClass="mi" /></td>
<td><asp:ImageButton id="ibResetFilters" runat="server" ImageUrl="Images/DataGrid/ResetFilters.gif" AlternateText="0" CssClass="mi" /></td>
</tr></table></td></tr>
</table>
</td></tr>
<tr><td>
<table id="SearchTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lSearch" runat="server" /></td><td><asp:TextBox id="tbSearch" runat="server" CssClass="tb" /></td><td><asp:Button id="btSearch" runat="server" CssClass="btm4" /><asp:Button id="btCancelSearch" runat="server" CssClass="btm4" /><asp:Button id="btCancelAll" runat="server" CssClass="btm4" /></td>
<td><img id="imSearchPlus" runat="server" src="Images/Plus.gif" alt="+" /></td><td><asp:HyperLink id="hlESearch" runat="server" NavigateUrl="javascript:" CssClass="la" /></td></tr>
</table>
<table id="ts" runat="server" cellspacing="0" cellpadding="0"><tr><td><asp:CheckBoxList id="chbs" runat="server" RepeatDirection="Horizontal" CssClass="chbl" /></td></tr></table>
</td></tr>
<tr><td><asp:ImageButton id="imfp2" runat="server" AlternateText="|&lt;" /><asp:ImageButton id="impp2" runat="server" AlternateText="&lt;&lt;" /><asp:ImageButton id="impr2" runat="server" AlternateText="&lt;" /><asp:ImageButton id="imnr2" runat="server" AlternateText="&gt;" /><asp:ImageButton id="imnp2" runat="server" AlternateText="&gt;&gt;" /><asp:ImageButton id="imlp2" runat="server" AlternateText="&gt;|" /></td></tr>
<tr><td>
<table id="DateTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><span id="from" runat="server"></span></td><td><uc:DatePicker id="d1" runat="server" /></td><td><span id="to" runat="server"></span></td><td><uc:DatePicker id="d2" runat="server" /></td><td><asp:DropDownList id="period" runat="server" CssClass="ddl" /></td></tr>
</table>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" AllowPaging="True" GridLines="None" CellSpacing="0" CellPadding="0" CssClass="g">
<PagerStyle Visible="False" />
<HeaderStyle CssClass="gt" />
<ItemStyle CssClass="gi" />
<AlternatingItemStyle CssClass="gai" />
<FooterStyle CssClass="gf" />
<Columns>
<asp:TemplateColumn ItemStyle-CssClass="gfc"><ItemTemplate><table cellspacing="0" cellpadding="0"><tr><asp:Literal id="div" runat="server" /><td><a id="a" runat="server" href="javascript:"><img src="Images/Glass.gif" width="13" height="12" border="0" alt="&gt;"></a></td><asp:Literal id="div2" runat="server" /></tr></table></ItemTemplate><FooterTemplate><img runat="server" src="Images/DataGrid/Sum.gif" alt="&#931;" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton runat="server" CssClass="l" /><input type="checkbox" runat="server" /><br><asp:DropDownList runat="server" CssClass="ddl" Visible="false" /></HeaderTemplate><FooterTemplate><asp:Literal runat="server" /></FooterTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Literal id="l" runat="server" />
</td></tr>
<tr><td class="gempty"><asp:Literal id="lNoEntry" runat="server" /></td></tr>
<tr><td>
<table id="Table4" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:ImageButton id="imfp" runat="server" AlternateText="|&lt;" /><asp:ImageButton id="impp" runat="server" AlternateText="&lt;&lt;" /><asp:ImageButton id="impr" runat="server" AlternateText="&lt;" /><asp:ImageButton id="imnr" runat="server" AlternateText="&gt;" /><asp:ImageButton id="imnp" runat="server" AlternateText="&gt;&gt;" /><asp:ImageButton id="imlp" runat="server" AlternateText="&gt;|" /></td>
<td><asp:Literal id="lPage" runat="server" /></td><td align="right"><asp:DropDownList id="rpp" runat="server" AutoPostBack="True" CssClass="ddl" /></td></tr>
</table>
</td></tr>
<tr><td>
<table id="TableDetails" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="dit"><asp:Label id="lblDetails" runat="server" /></td></tr>
<tr><td><asp:Literal id="Detail" runat="server" /></td></tr>
</table>
</td></tr>
</table>
</td>
</tr>
</table>
<div style="display:none"><input type="hidden" id="hfDetail" runat="server" /><asp:Button id="btDetail" runat="server" /><asp:Button id="btRefresh" runat="server" /><asp:Button id="btResetFilters" runat="server" /></div>
