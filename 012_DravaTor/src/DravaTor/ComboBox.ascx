<%@ Control Language="C#" Inherits="DravaTor.ComboBox" AutoEventWireup="false" %>
<div id="div" runat="server" style="position:relative"><asp:TextBox id="tb" runat="server" /><asp:DropDownList id="ddl2" runat="server" style="position:absolute;left:0px;" /></div>
<asp:DropDownList id="ddl" runat="server" Visible="false" />
<img id="im" runat="server" visible="false" src="Images/1x1.gif" alt="" />
<asp:RequiredFieldValidator id="rfv" runat="server" Enabled="false" Visible="false" />
<asp:Literal id="l" runat="server" />
