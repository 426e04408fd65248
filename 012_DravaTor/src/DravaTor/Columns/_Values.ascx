<%@ Control Language="C#" Inherits="DravaTor.Columns._Values" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="QueryBuilder" Src="~/QueryBuilder.ascx" %>
<table id="Table1" runat="server">
<tr><td><label id="lblValues" runat="server"></label></td><td><asp:RadioButtonList id="rblValues" runat="server" onclick="lo();" RepeatDirection="Horizontal" /></td></tr>
<tr><td></td><td><asp:TextBox id="tbValues" runat="server" TextMode="MultiLine" /><br><asp:Literal id="lValues" runat="server" /></td></tr>
<tr><td></td><td><uc:QueryBuilder id="qb1" runat="server" /></td></tr>
<tr><td></td><td><asp:Literal id="lSearch" runat="server" /></td></tr>
<tr><td><label id="lblDefault" runat="server"></label></td><td><asp:RadioButtonList id="rblDefault" runat="server" onclick="lo();" RepeatDirection="Horizontal" /></td></tr>
<tr><td></td><td><asp:TextBox id="tbDefault" runat="server" /> <asp:Literal id="lDefault" runat="server" /></td></tr>
<tr><td></td><td><uc:QueryBuilder id="qb2" runat="server" /></td></tr>
<tr><td><label id="lblOptions" runat="server"></label></td><td><asp:CheckBox id="chbUseEver" runat="server" /></td></tr>
</table>
