<%@ Page Language="C#" Inherits="DravaTor.WAP.Login" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:TextView id="lbl" runat="server" Visible="False" />
<mobile:Label id="lblName" runat="server" />
<mobile:TextBox id="tbName" runat="server" />
<mobile:Label id="lblPassword" runat="server" />
<mobile:TextBox id="tbPassword" runat="server" Password="True" />
<mobile:Command id="btLogin" runat="server" />
<mobile:Command id="btLogout" runat="server" />
<mobile:TextView id="lbl2" runat="server" />
</mobile:Form>
