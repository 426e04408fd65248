<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Mobile.NewMessage" AutoEventWireup="false" %>
<%@ Register TagPrefix="mobile" Namespace="System.Web.UI.MobileControls" Assembly="System.Web.UI.MobileControls" %>
<mobile:Form id="form" runat="server">
<mobile:TextView id="lbl" runat="server" Visible="False" />
<mobile:Label id="lblTo" runat="server" />
<mobile:TextBox id="tbTo" runat="server" />
<mobile:SelectionList id="ddl" runat="server" />
<mobile:Label id="lblCc" runat="server" />
<mobile:TextBox id="tbCc" runat="server" />
<mobile:Label id="lblSubject" runat="server" />
<mobile:TextBox id="tbSubject" runat="server" />
<mobile:Label id="lblMessage" runat="server" />
<mobile:TextBox id="tbBody" runat="server" />
<mobile:Command id="btSend" runat="server" />
<mobile:Link id="hlBack" runat="server" />
</mobile:Form>
