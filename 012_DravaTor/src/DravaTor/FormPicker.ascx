<%@ Control Language="C#" Inherits="DravaTor.FormPicker" AutoEventWireup="false" %>
<asp:DropDownList id="ddlAppGroups" runat="server" />
<asp:DropDownList id="ddlApps" runat="server" />
<asp:DropDownList id="ddlForms" runat="server" />
<asp:ImageButton id="bt" runat="server" ImageUrl="~/Images/Go.gif" AlternateText="&gt;" CausesValidation="false" />
<asp:Literal id="l2" runat="server" Visible="false" />
<asp:Literal id="l" runat="server" />
