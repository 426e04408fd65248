<%@ Page Language="C#" Inherits="DravaTor.Mobile.Default" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:TextView id="lbl" runat="server" />
</mobile:Form>
