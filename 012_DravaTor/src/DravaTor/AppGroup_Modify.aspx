<%@ Page Language="C#" Inherits="DravaTor.AppGroup_Modify" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="File_Control" Src="~/File_Control.ascx" %>
<%@ Register TagPrefix="uc" TagName="MultiListBox" Src="~/MultiListBox.ascx" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body onload="lo();">
<form runat="server">
<table id="Table1" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:Literal id="lTitle" runat="server" /></td></tr>
<tr><td><asp:Table id="HeaderTable" runat="server" CellSpacing="0" CellPadding="0" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server">
<tr><td><label id="lblName" runat="server"></label></td><td><asp:TextBox id="tbName" runat="server" /></td></tr>
</table>
<table id="Table3" runat="server">
<tr><td><label id="lblImage" runat="server"></label></td><td><uc:File_Control id="file" runat="server" /></td></tr>
</table>
<table id="Table4" runat="server">
<tr><td><label id="lblRights" runat="server"></label></td><td><uc:MultiListBox id="mlb" runat="server" /></td></tr>
<tr><td><asp:HyperLink id="hlSummary" runat="server" NavigateUrl="javascript:" /></td></tr>
</table>
</td>
</tr>
<tr><td><asp:Label id="lblMessage" runat="server" /></td></tr>
<tr>
<td>
<table id="ToolbarTable" runat="server">
<tr><td><asp:Button id="btSave" runat="server" /><asp:Button id="btDelete" runat="server" /></td></tr>
<tr><td><asp:Label id="lblWait" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
<asp:RequiredFieldValidator id="rfvName" runat="server" ControlToValidate="tbName" Display="None" />
<asp:Label id="lblHeaderJavaScript" runat="server" />
<input type="hidden" id="hfHeader" runat="server" />
<asp:Literal id="lTitleText" runat="server" Visible="false" />
<input type="hidden" id="hf" runat="server" />
<asp:Literal id="vsjs" runat="server" />
<asp:ValidationSummary id="vs" runat="server" ShowSummary="False" />
</form>
</body>
</html>
