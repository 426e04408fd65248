<%@ Page Language="C#" Inherits="DravaTor.Apps" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="MySettings" Src="MySettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="App_Forms" Src="App_Forms.ascx" %>
<%@ Register TagPrefix="uc" TagName="App_Categories" Src="App_Categories.ascx" %>
<%@ Register TagPrefix="uc" TagName="App_Tools" Src="App_Tools.ascx" %>
<%@ Register TagPrefix="uc" TagName="App_Portals" Src="App_Portals.ascx" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Menu">
<form runat="server">
<table id="MainTable" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Image id="imLogo" runat="server" /><asp:Literal id="lMenu" runat="server" /></td></tr>
<tr>
<td>
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Literal id="lApps" runat="server" /></td></tr>
<tr>
<td>
<asp:HyperLink id="hlNew" runat="server" NavigateUrl="javascript:" Text="+" />
<asp:HyperLink id="hlImport" runat="server" NavigateUrl="javascript:" Text="&lt;" />
<asp:HyperLink id="hlSortOrder" runat="server" NavigateUrl="javascript:" Text="^v" />
<asp:HyperLink id="hlEdit" runat="server" NavigateUrl="javascript:" Text="..." />
<asp:HyperLink id="hlExport" runat="server" NavigateUrl="javascript:" Text="&gt;" />
<asp:Literal id="lBack" runat="server" />
</td>
</tr>
<tr>
<td>
<asp:DataGrid id="dg2" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><img id="im" runat="server" src="Images/Plus.gif" alt="" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn><ItemTemplate><table id="t" runat="server" onclick="" cellspacing="0" cellpadding="0" width="100%"><tr><td><asp:HyperLink id="hl" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "name") %>' /></td></tr></table><table id="AppTable" runat="server" cellspacing="0" cellpadding="0" width="100%"><tr><td><uc:App_Forms id="c" runat="server" /></td></tr><tr><td><uc:App_Categories id="c2" runat="server" /></td></tr><tr><td><uc:App_Tools id="c3" runat="server" /></td></tr></table></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
</table>
<table id="Table5" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Literal id="lPortals" runat="server" /></td></tr>
<tr>
<td>
<asp:DataGrid id="dg" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><uc:App_Portals id="c" runat="server" /></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
<table id="Table9" runat="server" cellspacing="0" cellpadding="0">
<tr><td><asp:HyperLink id="hlModify" runat="server" NavigateUrl="javascript:" /></td></tr>
<tr><td><asp:HyperLink id="hlRegister" runat="server" NavigateUrl="javascript:" /></td></tr>
<tr><td><asp:HyperLink id="hlTools" runat="server" NavigateUrl="Tools.aspx" Target="main" /></td></tr>
<tr><td><asp:HyperLink id="hlRestart" runat="server" NavigateUrl="Restart/Default.aspx" Target="_top" /></td></tr>
</table>
</td>
</tr>
</table>
<uc:MySettings id="ms" runat="server" />
<table id="TableElearning" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td class="MenuTitleTD"><asp:Label id="lblElearning" runat="server" /></td></tr>
<tr>
<td>
<asp:Literal id="elback" runat="server" />
<asp:DataGrid id="dgel" runat="server" AutoGenerateColumns="False" ShowHeader="False" GridLines="None" CellSpacing="0" CellPadding="0" Width="100%">
<Columns>
<asp:TemplateColumn><ItemTemplate><table id="t" runat="server" cellspacing="0" cellpadding="0" width="100%"><tr><td><asp:HyperLink id="hl" runat="server" /></td></tr></table></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</td>
</tr>
<tr><td><asp:Literal id="lElearning" runat="server" /></td></tr>
<tr>
<td>
<table id="TableElearning2" runat="server" cellspacing="0" cellpadding="0">
<tr><td><img id="imQuestion" runat="server" src="Images/Elearning/Question.png" alt="" /></td><td><asp:HyperLink id="hlQuestion" runat="server" NavigateUrl="javascript:" /></td></tr>
<tr><td><img id="imEmail" runat="server" src="Images/Elearning/Email.png" alt="" /></td><td><asp:HyperLink id="hlEmail" runat="server" /></td></tr>
<tr><td><img id="imICQ" runat="server" alt="" /></td><td><asp:HyperLink id="hlICQ" runat="server" /></td></tr>
<tr><td><img id="imMSN" runat="server" src="Images/Elearning/MSN.png" alt="" /></td><td><asp:HyperLink id="hlMSN" runat="server" NavigateUrl="javascript:" /></td></tr>
<tr><td><img id="imSkype" runat="server" src="Images/Elearning/Skype.png" alt="" /></td><td><asp:HyperLink id="hlSkype" runat="server" /></td></tr>
<tr><td><img id="imNotepad" runat="server" src="Images/Elearning/Notepad.png" alt="" /></td><td><asp:HyperLink id="hlNotepad" runat="server" NavigateUrl="javascript:" /></td></tr>
<tr><td><img id="imExportCourse" runat="server" src="Images/Elearning/ExportCourse.png" alt="" /></td><td><asp:HyperLink id="hlExportCourse" runat="server" NavigateUrl="javascript:" /></td></tr>
</table>
</td>
</tr>
</table>
<table id="t" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr><td><asp:Label id="lblCopyright" runat="server" /></td></tr>
</table>
</td>
</tr>
</table>
<asp:Literal id="lImages" runat="server" />
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
