<%@ Page Language="C#" Inherits="DravaTor.Form_Toolbar" AutoEventWireup="false" %>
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
<tr><td class="MenuTitleTD"><asp:Literal id="lForm" runat="server" /></td></tr>
<tr>
<td>
<div id="div0" runat="server">
<div id="div" runat="server">
<asp:HyperLink id="hlEdit" runat="server" NavigateUrl="javascript:" Text="..." />
<asp:ImageButton id="btCopy" runat="server" AlternateText="=" />
</div>
</div>
</td>
</tr>
<tr><td><asp:HyperLink id="hlLinks" runat="server" Target="main" /></td></tr>
<tr><td><asp:HyperLink id="hlExport" runat="server" Target="main" /></td></tr>
</table>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Label id="lblControls" runat="server" /></td></tr>
<tr><td><asp:HyperLink id="hlTitle" runat="server" NavigateUrl="javascript:" Text="Title" /></td></tr>
<tr><td><asp:HyperLink id="hlTextBox" runat="server" NavigateUrl="javascript:" Text="TextBox" /></td></tr>
<tr><td><asp:HyperLink id="hlTextArea" runat="server" NavigateUrl="javascript:" Text="TextArea" /></td></tr>
<tr><td><asp:HyperLink id="hlRichTextBox" runat="server" NavigateUrl="javascript:" Text="RichTextBox" /></td></tr>
<tr><td><asp:HyperLink id="hlComboBox" runat="server" NavigateUrl="javascript:" Text="ComboBox" /></td></tr>
<tr><td><asp:HyperLink id="hlListBox" runat="server" NavigateUrl="javascript:" Text="ListBox" /></td></tr>
<tr><td><asp:HyperLink id="hlMultiListBox" runat="server" NavigateUrl="javascript:" Text="MultiListBox" /></td></tr>
<tr><td><asp:HyperLink id="hlRadio" runat="server" NavigateUrl="javascript:" Text="Radio" /></td></tr>
<tr><td><asp:HyperLink id="hlCheckBox" runat="server" NavigateUrl="javascript:" Text="CheckBox" /></td></tr>
<tr><td><asp:HyperLink id="hlDatePicker" runat="server" NavigateUrl="javascript:" Text="DatePicker" /></td></tr>
<tr><td><asp:HyperLink id="hlForeignKey" runat="server" NavigateUrl="javascript:" Text="ForeignKey" /></td></tr>
<tr><td><asp:HyperLink id="hlFile" runat="server" NavigateUrl="javascript:" Text="File" /></td></tr>
<tr><td><asp:HyperLink id="hlImage" runat="server" NavigateUrl="javascript:" Text="Image" /></td></tr>
<tr><td><asp:HyperLink id="hlAutoSum" runat="server" NavigateUrl="javascript:" Text="AutoSum" /></td></tr>
<tr><td><asp:HyperLink id="hlHistory" runat="server" NavigateUrl="javascript:" Text="History" /></td></tr>
<tr><td><asp:HyperLink id="hlTab" runat="server" NavigateUrl="javascript:" Text="Tab" /></td></tr>
<tr><td><asp:HyperLink id="hlRichText" runat="server" NavigateUrl="javascript:" Text="RichText" /></td></tr>
<tr><td><asp:HyperLink id="hlDataGrid" runat="server" NavigateUrl="javascript:" Text="DataGrid" /></td></tr>
<tr><td><asp:HyperLink id="hlLiteDataGrid" runat="server" NavigateUrl="javascript:" Text="LiteDataGrid" /></td></tr>
<tr><td><asp:HyperLink id="hlCalendar" runat="server" NavigateUrl="javascript:" Text="Calendar" /></td></tr>
<tr><td><asp:HyperLink id="hlTimeTable" runat="server" NavigateUrl="javascript:" Text="TimeTable" /></td></tr>
<tr><td><asp:HyperLink id="hlMap" runat="server" NavigateUrl="javascript:" Text="Map" /></td></tr>
<tr><td><asp:HyperLink id="hlButton" runat="server" NavigateUrl="javascript:" Text="Button" /></td></tr>
<tr><td><asp:HyperLink id="hlHTML" runat="server" NavigateUrl="javascript:" Text="HTML" /></td></tr>
<tr><td><asp:HyperLink id="hlJavaScript" runat="server" NavigateUrl="javascript:" Text="JavaScript" /></td></tr>
<tr><td><asp:HyperLink id="hlSpace" runat="server" NavigateUrl="javascript:" Text="Space" /></td></tr>
<tr><td><asp:LinkButton id="lbtSchedule" runat="server" Text="Schedule" /></td></tr>
<tr><td><asp:LinkButton id="lbtWatcher" runat="server" Text="Watcher" /></td></tr>
</table>
</td>
</tr>
</table>
<input type="hidden" id="hf" runat="server" />
<asp:Literal id="lJavaScript" runat="server" />
</form>
</body>
</html>
