<%@ Control Language="C#" Inherits="DravaTor.ComboBox2" AutoEventWireup="false" %>
<table id="t" runat="server" cellspacing="0" cellpadding="0"><tr><td><select id="ddl" runat="server" class="ddl"></select></td><td><asp:TextBox id="tb" runat="server" CssClass="tb" /></td></tr></table><asp:Literal id="lWidth" runat="server" Visible="false" />
