<%@ Control Language="C#" Inherits="DravaTor.Columns.Events" AutoEventWireup="false" %>
<table id="Table1" runat="server">
<tr><td><label id="lblOnBlur" runat="server"></label></td><td><asp:TextBox id="tbOnBlur" runat="server" /> <asp:Literal id="lOnBlur" runat="server" /><div id="div" runat="server"><asp:CheckBox id="chbLetter" runat="server" /><br><asp:CheckBox id="chbSpaces" runat="server" /></div></td></tr>
<tr><td><label id="lblOnChange" runat="server"></label></td><td><asp:TextBox id="tbOnChange" runat="server" /> <asp:Literal id="lOnChange" runat="server" /></td></tr>
<tr><td><label id="lblOnClick" runat="server"></label></td><td><asp:TextBox id="tbOnClick" runat="server" /> <asp:Literal id="lOnClick" runat="server" /></td></tr>
<tr><td><label id="lblOnFocus" runat="server"></label></td><td><asp:TextBox id="tbOnFocus" runat="server" /> <asp:Literal id="lOnFocus" runat="server" /></td></tr>
</table>
