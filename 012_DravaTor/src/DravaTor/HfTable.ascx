<%@ Control Language="C#" Inherits="DravaTor.HfTable" AutoEventWireup="false" %>
<input type="hidden" id="hf" runat="server" /><asp:Button id="bt" runat="server" CausesValidation="false" style="display:none" /><asp:Literal id="l" runat="server" />
