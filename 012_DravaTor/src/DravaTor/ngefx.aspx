<%@ Page Language="C#" Inherits="DravaTor.ngefx_Page" AutoEventWireup="false" %><asp:Literal id="l" runat="server" />
