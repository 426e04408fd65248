<%@ Page Language="C#" Inherits="DravaTor.Error.Error" AutoEventWireup="false" %>
<html>
<head><title></title></head>
<body></body>
</html>
