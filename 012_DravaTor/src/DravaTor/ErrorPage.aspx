<%@ Page Language="C#" AutoEventWireup="false" %>
<html>
<head><title>Error</title></head>
<body>
<table>
<% System.Collections.ArrayList errors = Application["Error"] as System.Collections.ArrayList;
   if (errors != null) foreach (string[] row in errors) { %>
<tr><td valign="top"><b><%= HttpUtility.HtmlEncode(row[0]) %></b></td><td><pre><%= HttpUtility.HtmlEncode(row[1]) %></pre></td></tr>
<% } %>
</table>
</body>
</html>
