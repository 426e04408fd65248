<%@ Page Language="C#" Inherits="DravaTor.Elearning.Test" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
<asp:Literal id="style" runat="server" />
</head>
<body class="Main"><asp:Literal id="onload" runat="server" />
<form id="Default" runat="server">
<asp:ValidationSummary id="vs" runat="server" /><asp:Literal id="vsjs" runat="server" />
<asp:Literal id="images" runat="server" /><asp:Literal id="images2" runat="server" />
<asp:Literal id="header" runat="server" />
<asp:Literal id="content1" runat="server" />
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="4">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:Label id="lbl" runat="server" /><asp:RadioButtonList id="rbl" runat="server" /><asp:CheckBoxList id="chb" runat="server" /><asp:RequiredFieldValidator id="rfv" runat="server" ControlToValidate="rbl" Display="None" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<asp:Literal id="content2" runat="server" />
<div id="footer" runat="server"><a id="hl1" runat="server" href="javascript:"><img id="imPrevious" runat="server" src="../Images/1x1.gif" alt="" /></a><asp:Button id="btPrevious" runat="server" /> <a id="hl2" runat="server" href="javascript:"><img id="imNext" runat="server" src="../Images/1x1.gif" alt="" /></a><asp:Button id="btNext" runat="server" /></div>
<asp:Literal id="js" runat="server" />
</form>
</body>
</html>
