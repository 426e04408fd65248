<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Mobile.DeleteMessage" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:Label id="lbl" runat="server" />
<mobile:Command id="btYes" runat="server" />
<mobile:Command id="btNo" runat="server" />
</mobile:Form>
