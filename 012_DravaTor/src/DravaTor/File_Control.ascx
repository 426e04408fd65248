<%@ Control Language="C#" Inherits="DravaTor.File_Control" AutoEventWireup="false" %>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Label id="l" runat="server" /></td></tr>
<tr><td><input type="file" id="file" runat="server" /><asp:Literal id="lUpload" runat="server" /><asp:Button id="btUpload" runat="server" style="display:none" /><asp:Button id="btNew" runat="server" /><asp:Button id="btEdit" runat="server" /><asp:Button id="btDelete" runat="server" /></td></tr>
</table>
<asp:TextBox id="tb" runat="server" style="display:none" />
<asp:TextBox id="tb2" runat="server" style="display:none" />
<asp:Literal id="js" runat="server" />
