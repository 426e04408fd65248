<%@ Control Language="C#" Inherits="DravaTor.Columns._Button_Control" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ComboBox" Src="~/ComboBox.ascx" %>
<table id="Table1" runat="server">
<tr><td><label id="lblTitle" runat="server"></label></td><td><asp:TextBox id="tbTitle" runat="server" /></td></tr>
<tr><td><label id="lblWidth" runat="server"></label></td><td><asp:TextBox id="tbWidth" runat="server" /></td></tr>
<tr><td colspan="2"><asp:Label id="lblEvents" runat="server" /></td></tr>
<tr><td><label id="lblJavaScript" runat="server"></label></td><td><uc:ComboBox id="cbOnClick" runat="server" /> <asp:Literal id="lJavaScript" runat="server" /></td></tr>
<tr><td><label id="lblScript" runat="server"></label></td><td><asp:HyperLink id="hlScript" runat="server" NavigateUrl="javascript:" /> <asp:Literal id="lScript" runat="server" /></td></tr>
</table>
