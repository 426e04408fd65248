<%@ Page Language="C#" Inherits="DravaTor.Mobile.Search" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:TextBox id="tb" runat="server" />
<mobile:Command id="bt" runat="server" />
<mobile:Command id="btCustomise" runat="server" />
<mobile:TextView id="lbl" runat="server" />
</mobile:Form>
