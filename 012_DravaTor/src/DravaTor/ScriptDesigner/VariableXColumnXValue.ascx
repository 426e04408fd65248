<%@ Control Language="C#" Inherits="DravaTor.ScriptDesigner.VariableXColumnXValue" AutoEventWireup="false" %>
<%@ Register TagPrefix="sd" TagName="VariableXColumn" Src="VariableXColumn.ascx" %>
<table id="t" runat="server" cellspacing="0" cellpadding="0">
<tr><td><sd:VariableXColumn id="vxc" runat="server" /></td><td><asp:TextBox id="tb" runat="server" /><span style="display:none"><asp:Literal id="lWidth" runat="server" Text="150" /></span></td></tr>
</table>
