<%@ Control Language="C#" Inherits="DravaTor.DragDrop" AutoEventWireup="false" %>
<input type="hidden" id="hfCommand" runat="server" /><input type="hidden" id="hfMovingItem" runat="server" /><input type="hidden" id="hfActiveItem" runat="server" />
<asp:LinkButton id="lbt" runat="server" CausesValidation="false" style="display:none" /><asp:Button id="Button" runat="server" CausesValidation="false" CssClass="h" />
