<%@ Control Language="C#" Inherits="DravaTor.Columns.Help" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="~/QueryBuilder.ascx" %>
<table id="Table1" runat="server">
<tr><td><label id="lbl" runat="server"></label></td><td><asp:RadioButtonList id="rbl" runat="server" onclick="lo();" RepeatDirection="Horizontal" /></td></tr>
<tr><td></td><td><asp:TextBox id="tb" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td></td><td><uc:QueryBuilder id="qb" runat="server" /></td></tr>
</table>
