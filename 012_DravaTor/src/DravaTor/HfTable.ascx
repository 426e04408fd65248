<%@ Control Language="C#" Inherits="DravaTor.HfTable" AutoEventWireup="false" %>
<input type="hidden" id="hf" runat="server" /><asp:Button id="bt" runat="server" CssClass="h" CausesValidation="false" /><asp:Literal id="l" runat="server" />
