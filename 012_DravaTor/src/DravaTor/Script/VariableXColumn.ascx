<%@ Control Language="C#" Inherits="DravaTor.Script.VariableXColumn" AutoEventWireup="false" %>
<asp:DropDownList id="ddl" runat="server" />
