<%@ Page Language="C#" Inherits="DravaTor.Portlets" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Login" Src="Login.ascx" %>
<html>
<head>
<title><asp:Literal id="title" runat="server" /></title>
<link rel="stylesheet" type="text/css" href="DravaTor.css">
<script type="text/javascript" src="domLib.js"></script><script type="text/javascript" src="domTT.js"></script><script type="text/javascript" src="DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<div id="div" runat="server"><img id="im" runat="server" src="Images/Wait.gif" style="display:none" alt="" /></div>
<input type="hidden" id="hfScrollX" runat="server" /><input type="hidden" id="hfScrollY" runat="server" /><input type="hidden" id="hfPageCounter" runat="server" />
<asp:Label id="lblErrorMessage" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td valign="top">
<asp:Literal id="lImage" runat="server" />
<table id="Table2" runat="server" cellspacing="0" cellpadding="0" width="100%">
<tr>
<td valign="top">
<div id="divWizards" runat="server">
<div id="divWizard1" runat="server"></div>
<div><asp:HyperLink id="hlWizard2" runat="server" NavigateUrl="javascript:" /></div>
<div><asp:HyperLink id="hlWizard3" runat="server" NavigateUrl="javascript:" /></div>
<div><asp:HyperLink id="hlWizard4" runat="server" NavigateUrl="javascript:" /></div>
<div><asp:HyperLink id="hlWizard5" runat="server" NavigateUrl="javascript:" /></div>
</div>
<asp:PlaceHolder id="ph1" runat="server" />
</td>
<td valign="top"><asp:PlaceHolder id="ph2" runat="server" /></td>
</tr>
</table>
</td>
<td valign="top">
<uc:Login id="Login1" runat="server" />
<asp:PlaceHolder id="ph3" runat="server" />
</td>
</tr>
</table>
<asp:LinkButton id="bt" runat="server" />
<asp:Literal id="js" runat="server" />
<asp:Literal id="js2" runat="server" />
</form>
</body>
</html>
