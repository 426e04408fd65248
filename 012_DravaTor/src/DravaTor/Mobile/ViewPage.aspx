<%@ Page Language="C#" Inherits="DravaTor.Mobile.ViewPage" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:TextView id="sorting" runat="server" />
<mobile:TextView id="lbl" runat="server" />
<mobile:TextView id="pages" runat="server" />
<mobile:TextView id="links" runat="server" />
<mobile:TextView id="back" runat="server" />
</mobile:Form>
