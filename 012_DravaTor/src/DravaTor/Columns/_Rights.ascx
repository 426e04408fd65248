<%@ Control Language="C#" Inherits="DravaTor.Columns._Rights" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="~/MultiListBox.ascx" %>
<table id="Table1" runat="server">
<tr><td><label id="lblRights" runat="server"></label></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
<tr><td><label id="lblShowValue" runat="server"></label></td><td><asp:RadioButtonList id="rbl" runat="server" /></td></tr>
</table>
