<%@ Page Language="C#" Inherits="DravaTor.Templates.Default" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="../_Title.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body>
<form runat="server">
<uc:Title id="title" runat="server" />
<table id="Table1" runat="server">
<tr><td><label id="lPassword" runat="server"></label></td><td><asp:TextBox id="tb" runat="server" CssClass="tb" TextMode="Password" /></td><td><img id="im" runat="server" src="../Images/1x1.gif" width="1" height="1" alt="" /></td></tr>
<tr><td></td><td colspan="2"><asp:Literal id="lHelp" runat="server" /></td></tr>
</table>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:Literal id="l" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:HyperLink id="hl" runat="server" CssClass="la" Text='<%# Container.DataItem %>' NavigateUrl='<%# Container.DataItem %>' Target="_blank" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><input type="file" id="file" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<table id="Table2" runat="server"><tr><td><img id="im2" runat="server" src="../Images/1x1.gif" width="1" height="1" alt="" /></td><td><asp:Button id="bt" runat="server" CssClass="btm0" /></td></tr></table>
<asp:Label id="lblMessage" runat="server" /><asp:Literal id="pwd" runat="server" Visible="false" /><asp:Literal id="l" runat="server" />
</form>
</body>
</html>
