<%@ Control Language="C#" Inherits="DravaTor.Div" AutoEventWireup="false" %>
<div id="divo" runat="server"><div id="divi" runat="server"></div></div>
