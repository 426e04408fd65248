<%@ Control Language="C#" Inherits="DravaTor.HfTable" AutoEventWireup="false" %>
<input type="hidden" id="hf" runat="server" />
<asp:Button id="bt" runat="server" style="display:none" CausesValidation="false" />
<asp:Literal id="l" runat="server" />
