<%@ Control Language="C#" Inherits="DravaTor.HfValue" AutoEventWireup="false" %>
<input type="hidden" id="hf" runat="server" /><asp:Button id="bt" runat="server" CssClass="h" CausesValidation="false" /><asp:Literal id="l" runat="server" /><asp:Literal id="l2" runat="server" />
