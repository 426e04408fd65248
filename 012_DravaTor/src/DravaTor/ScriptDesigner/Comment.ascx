<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.Comment" AutoEventWireup="false" %>
<div id="div" runat="server"></div><asp:TextBox id="tb" runat="server" TextMode="MultiLine" Rows="2" />
