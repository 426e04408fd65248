<%@ Page Language="C#" Inherits="DravaTor.Mobile.CustomiseSearch" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:SelectionList id="list" runat="server" SelectType="CheckBox" DataTextField="name" DataValueField="id" />
<mobile:Command id="bt" runat="server" />
</mobile:Form>
