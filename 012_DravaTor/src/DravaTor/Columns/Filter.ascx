<%@ Control Language="C#" Inherits="DravaTor.Columns.Filter" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="~/QueryBuilder.ascx" %>
<table id="Table1" runat="server">
<tr><td><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbShow" runat="server" onclick="lo();" /> <asp:Literal id="lFilter" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox id="chbMultipleAssignment" runat="server" /> <asp:Literal id="lMultipleAssignment" runat="server" /></td></tr>
<tr><td><label id="lblRpp" runat="server"></label></td><td><asp:DropDownList id="ddlRpp" runat="server" /> <asp:Literal id="lRpp" runat="server" /></td></tr>
<tr><td><label id="lblGroup" runat="server"></label></td><td><asp:RadioButtonList id="rblGroup" runat="server" /> <asp:Literal id="lGroup" runat="server" /></td></tr>
<tr><td><label id="lblItemUser" runat="server"></label></td><td><uc:QueryBuilder id="qb" runat="server" /> <asp:Literal id="lItemUser" runat="server" /></td></tr>
</table>
