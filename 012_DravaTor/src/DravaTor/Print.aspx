<%@ Page Language="C#" Inherits="DravaTor.Print" AutoEventWireup="false" %>
<asp:Literal id="l" runat="server" />
