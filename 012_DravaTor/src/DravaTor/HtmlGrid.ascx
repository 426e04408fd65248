<%@ Control Language="C#" Inherits="DravaTor.HtmlGrid" AutoEventWireup="false" %>
<input type="hidden" id="hfSC" runat="server" /><input type="hidden" id="hfSD" runat="server" /><asp:LinkButton id="_lbt" runat="server" />
