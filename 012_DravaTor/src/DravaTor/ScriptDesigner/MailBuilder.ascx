<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.MailBuilder" AutoEventWireup="false" %>
<asp:HyperLink id="hl" runat="server" NavigateUrl="javascript:" /><asp:TextBox id="tb" runat="server" style="display:none" />
