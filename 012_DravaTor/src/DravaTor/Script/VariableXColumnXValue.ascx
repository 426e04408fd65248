<%@ Control Language="C#" Inherits="DravaTor.Script.VariableXColumnXValue" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="VariableXColumn" Src="VariableXColumn.ascx" %>
<nobr><uc:VariableXColumn id="vxc" runat="server" /><asp:TextBox id="tb" runat="server" /><span style="display:none"><asp:Literal id="lWidth" runat="server" Text="150" /></span></nobr>
