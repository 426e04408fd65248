<%@ Page Language="C#" Inherits="DravaTor.Picker" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="HfValue" Src="HfValue.ascx" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main2">
<form runat="server">
<div id="div" runat="server"><img id="im" runat="server" src="Images/Wait.gif" style="display:none" alt="" /></div>
<input type="hidden" id="hfIDs" runat="server" /><input type="hidden" id="hfDetail" runat="server" />
<uc:HfValue id="HfValue1" runat="server" />
<table id="PickerTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr>
<td>
<table id="MenuTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><h4 id="h4" runat="server"></h4></td></tr>
<tr><td class="MenuToolbarTD"><asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" /> <asp:ImageButton id="ibResetFilters" runat="server" ImageUrl="~/Images/DataGrid/ResetFilters.gif" CausesValidation="false" /> <asp:ImageButton id="ibRefresh" runat="server" ImageUrl="~/Images/Refresh.gif" CausesValidation="false" /> <asp:HyperLink id="hlSearch" runat="server" NavigateUrl="javascript:"><img src="Images/Glass.gif" alt="" /></asp:HyperLink></td></tr>
</table>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td></td></tr>
<tr>
<td>
<table id="SearchTable" runat="server" cellspacing="0" cellpadding="2">
<tr><td><asp:Literal id="lSearch" runat="server" /></td><td><asp:TextBox id="tbSearch" runat="server" CssClass="tb" /></td><td><asp:Button id="btSearch" runat="server" CssClass="btm4" /> <asp:Button id="btCancelSearch" runat="server" CssClass="btm4" /> <asp:Button id="btCancelAll" runat="server" CssClass="btm4" /></td></tr>
</table>
</td>
</tr>
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" AllowPaging="True" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%" CssClass="g">
<HeaderStyle CssClass="gh1" />
<PagerStyle Visible="False" />
<Columns>
<asp:TemplateColumn><ItemTemplate><table cellspacing="0" cellpadding="0"><tr><asp:Literal id="div" runat="server" /><td><a id="a" runat="server" href="javascript:"><img src="Images/Glass.gif" width="13" height="12" border="0" alt=""></a></td></tr></table></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt1" runat="server" CausesValidation="false" /><input type="checkbox" id="chb1" runat="server" /><br><asp:DropDownList id="ddl1" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt2" runat="server" CausesValidation="false" /><input type="checkbox" id="chb2" runat="server" /><br><asp:DropDownList id="ddl2" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt3" runat="server" CausesValidation="false" /><input type="checkbox" id="chb3" runat="server" /><br><asp:DropDownList id="ddl3" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt4" runat="server" CausesValidation="false" /><input type="checkbox" id="chb4" runat="server" /><br><asp:DropDownList id="ddl4" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt5" runat="server" CausesValidation="false" /><input type="checkbox" id="chb5" runat="server" /><br><asp:DropDownList id="ddl5" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt6" runat="server" CausesValidation="false" /><input type="checkbox" id="chb6" runat="server" /><br><asp:DropDownList id="ddl6" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt7" runat="server" CausesValidation="false" /><input type="checkbox" id="chb7" runat="server" /><br><asp:DropDownList id="ddl7" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt8" runat="server" CausesValidation="false" /><input type="checkbox" id="chb8" runat="server" /><br><asp:DropDownList id="ddl8" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt9" runat="server" CausesValidation="false" /><input type="checkbox" id="chb9" runat="server" /><br><asp:DropDownList id="ddl9" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt10" runat="server" CausesValidation="false" /><input type="checkbox" id="chb10" runat="server" /><br><asp:DropDownList id="ddl10" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt11" runat="server" CausesValidation="false" /><input type="checkbox" id="chb11" runat="server" /><br><asp:DropDownList id="ddl11" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt12" runat="server" CausesValidation="false" /><input type="checkbox" id="chb12" runat="server" /><br><asp:DropDownList id="ddl12" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt13" runat="server" CausesValidation="false" /><input type="checkbox" id="chb13" runat="server" /><br><asp:DropDownList id="ddl13" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt14" runat="server" CausesValidation="false" /><input type="checkbox" id="chb14" runat="server" /><br><asp:DropDownList id="ddl14" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt15" runat="server" CausesValidation="false" /><input type="checkbox" id="chb15" runat="server" /><br><asp:DropDownList id="ddl15" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt16" runat="server" CausesValidation="false" /><input type="checkbox" id="chb16" runat="server" /><br><asp:DropDownList id="ddl16" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt17" runat="server" CausesValidation="false" /><input type="checkbox" id="chb17" runat="server" /><br><asp:DropDownList id="ddl17" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt18" runat="server" CausesValidation="false" /><input type="checkbox" id="chb18" runat="server" /><br><asp:DropDownList id="ddl18" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt19" runat="server" CausesValidation="false" /><input type="checkbox" id="chb19" runat="server" /><br><asp:DropDownList id="ddl19" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
<asp:TemplateColumn><HeaderTemplate><asp:LinkButton id="lbt20" runat="server" CausesValidation="false" /><input type="checkbox" id="chb20" runat="server" /><br><asp:DropDownList id="ddl20" runat="server" CssClass="ddl" /></HeaderTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
<tr><td><asp:Literal id="lNoEntry" runat="server" /></td></tr>
<tr>
<td>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:ImageButton id="imfp" runat="server" ImageUrl="~/Images/FirstPage.gif" CausesValidation="false" /> <asp:ImageButton id="impp" runat="server" ImageUrl="~/Images/PreviousPage.gif" CausesValidation="false" /> <asp:Literal id="lPage" runat="server" /> <asp:ImageButton id="imnp" runat="server" ImageUrl="~/Images/NextPage.gif" CausesValidation="false" /> <asp:ImageButton id="imlp" runat="server" ImageUrl="~/Images/LastPage.gif" CausesValidation="false" /></td><td><asp:DropDownList id="rpp" runat="server" AutoPostBack="True" CssClass="ddl" /></td><td><asp:Literal id="lCount" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<table id="ToolbarTable" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Button id="btSelect" runat="server" CssClass="bt" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Button id="btDetail" runat="server" CssClass="h" CausesValidation="false" /><asp:Button id="btRefresh" runat="server" CssClass="h" CausesValidation="false" /><asp:Button id="btResetFilters" runat="server" CssClass="h" CausesValidation="false" />
<asp:Literal id="l" runat="server" /><asp:Literal id="l2" runat="server" />
</form>
</body>
</html>
