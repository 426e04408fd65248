<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Mobile.DeleteMessages" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:TextView id="lbl" runat="server" />
<mobile:SelectionList id="list" runat="server" SelectType="CheckBox" />
<mobile:Command id="lbt" runat="server" />
<mobile:Link id="hlBack" runat="server" />
</mobile:Form>
