<%@ Page Language="C#" Inherits="DravaTor.FileUpload.Default" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="../_Title.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<uc:Title id="title" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="4">
<tr><td><label id="lPassword" runat="server"></label></td><td><asp:TextBox id="tb" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Literal id="lHelp" runat="server" /></td></tr>
</table>
<img id="im" runat="server" src="../Images/1x1.gif" height="1" alt="" /><img id="im2" runat="server" src="../Images/1x1.gif" height="1" alt="" />
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="2">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:Literal id="l" runat="server" /><asp:Label id="id" runat="server" style="display:none" /><span id="filename" runat="server"></span></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><input type="file" id="file" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><asp:Label id="dir" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<table id="Table2" runat="server" cellspacing="0" cellpadding="4">
<tr><td><asp:Button id="bt" runat="server" Text="OK" /></td></tr>
</table>
<asp:Literal id="pwd" runat="server" Visible="False" />
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
