<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Header" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="Title" Src="../_Title.ascx" %>
<html>
<head>
<link rel="stylesheet" type="text/css" href="../DravaTor.css">
<script type="text/javascript" src="../domLib.js"></script><script type="text/javascript" src="../domTT.js"></script><script type="text/javascript" src="../DravaTor.js"></script>
</head>
<body class="Main">
<form runat="server">
<uc:Title id="title" runat="server" />
<table id="Table1" runat="server" cellspacing="0" cellpadding="2">
<tr><td valign="top"><b><asp:Literal id="lFrom" runat="server" />:</b></td><td><asp:Literal id="from" runat="server" /> <asp:LinkButton id="lbt" runat="server" CssClass="l" /></td></tr>
<tr><td valign="top"><b><asp:Literal id="lDate" runat="server" />:</b></td><td><asp:Literal id="date" runat="server" /></td></tr>
<tr><td valign="top"><b><asp:Literal id="lSubject" runat="server" />:</b></td><td><asp:Literal id="subject" runat="server" /></td></tr>
<tr><td valign="top"><b><asp:Literal id="lTo" runat="server" />:</b></td><td><asp:Literal id="to" runat="server" /></td></tr>
<tr><td valign="top"><b><asp:Literal id="lCc" runat="server" />:</b></td><td><asp:Literal id="cc" runat="server" /></td></tr>
<tr><td valign="top"><b><asp:Literal id="lDetails" runat="server" />:</b></td><td><asp:HyperLink id="hl" runat="server" CssClass="l" /></td></tr>
<tr><td valign="top"><b><asp:Literal id="attachment" runat="server" />:</b></td><td><asp:Literal id="attachment2" runat="server" /> <asp:Literal id="attachments" runat="server" /></td></tr>
<tr><td colspan="2">
<table cellspacing="0" cellpadding="2">
<tr>
<td><asp:Button id="btBack" runat="server" /></td>
<td><asp:Button id="btReply" runat="server" /></td>
<td><asp:Button id="btReply2" runat="server" Text="+" /></td>
<td><asp:Button id="btForward" runat="server" /></td>
<td><asp:Button id="btForward2" runat="server" Text="+" /></td>
<td><asp:Button id="btDelete" runat="server" /></td>
<td><asp:Button id="btSave" runat="server" /></td>
<td><asp:Button id="btSave2" runat="server" Text="+" /></td>
</tr>
</table>
</td></tr>
</table>
<div style="display:none"><asp:Literal id="appgroup" runat="server" /><asp:Literal id="viewpage" runat="server" /><asp:Literal id="query" runat="server" /><asp:Literal id="account" runat="server" /><asp:Literal id="message" runat="server" /></div>
<asp:Literal id="l" runat="server" />
</form>
</body>
</html>
