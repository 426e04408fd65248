<%@ Page Language="C#" Inherits="DravaTor.ViewPage_ToolBar" AutoEventWireup="false" %>
<html>
<head>
<title></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Menu">
<form runat="server">
<table id="MainTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Literal id="lBack" runat="server" /></td></tr>
<tr>
<td>
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Literal id="lViewPage" runat="server" /></td></tr>
<tr>
<td>
<div id="div" runat="server">
<asp:HyperLink id="hlEdit" runat="server" NavigateUrl="javascript:" Text="..." />
<asp:ImageButton id="btCopy" runat="server" AlternateText="=" />
</div>
</td>
</tr>
</table>
<div id="div0" runat="server">
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Label id="lblControls" runat="server" /></td></tr>
<tr>
<td>
<table id="Table3" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:HyperLink id="hlTextBox" runat="server" NavigateUrl="javascript:" Text="TextBox" /></td></tr>
<tr><td><asp:HyperLink id="hlTitle" runat="server" NavigateUrl="javascript:" Text="Title" /></td></tr>
<tr><td><asp:HyperLink id="hlTab" runat="server" NavigateUrl="javascript:" Text="Tab" /></td></tr>
<tr><td><asp:HyperLink id="hlRichText" runat="server" NavigateUrl="javascript:" Text="RichText" /></td></tr>
<tr><td><asp:HyperLink id="hlHistory" runat="server" NavigateUrl="javascript:" Text="History" /></td></tr>
<tr><td><asp:HyperLink id="hlDataGrid" runat="server" NavigateUrl="javascript:" Text="DataGrid" /></td></tr>
<tr><td><asp:HyperLink id="hlDataSet" runat="server" NavigateUrl="javascript:" Text="DataSet" /></td></tr>
<tr><td><asp:HyperLink id="hlCalendar" runat="server" NavigateUrl="javascript:" Text="Calendar" /></td></tr>
<tr><td><asp:HyperLink id="hlTimeTable" runat="server" NavigateUrl="javascript:" Text="TimeTable" /></td></tr>
<tr><td><asp:HyperLink id="hlPlanner" runat="server" NavigateUrl="javascript:" Text="Planner" /></td></tr>
<tr><td><asp:HyperLink id="hlChart" runat="server" NavigateUrl="javascript:" Text="Chart" /></td></tr>
<tr><td><asp:HyperLink id="hlMap" runat="server" NavigateUrl="javascript:" Text="Map" /></td></tr>
<tr><td><asp:HyperLink id="hlNews" runat="server" NavigateUrl="javascript:" Text="News" /></td></tr>
<tr><td><asp:HyperLink id="hlTree" runat="server" NavigateUrl="javascript:" Text="Tree" /></td></tr>
<tr><td><asp:HyperLink id="hlEmail" runat="server" NavigateUrl="javascript:" Text="eMail" /></td></tr>
<tr><td><asp:HyperLink id="hlButton" runat="server" NavigateUrl="javascript:" Text="Button" /></td></tr>
<tr><td><asp:HyperLink id="hlHTML" runat="server" NavigateUrl="javascript:" Text="HTML" /></td></tr>
<tr><td><asp:HyperLink id="hlJavaScript" runat="server" NavigateUrl="javascript:" Text="JavaScript" /></td></tr>
<tr><td><asp:HyperLink id="hlSpace" runat="server" NavigateUrl="javascript:" Text="Space" /></td></tr>
</table>
</td>
</tr>
</table>
</div>
</td>
</tr>
</table>
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
