<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.VariableXColumn" AutoEventWireup="false" %>
<select id="ddl" runat="server"></select>
