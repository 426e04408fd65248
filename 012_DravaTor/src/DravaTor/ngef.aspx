<%@ Page Language="C#" Inherits="DravaTor.ngef_Page" AutoEventWireup="false" %><asp:Literal id="l" runat="server" />
