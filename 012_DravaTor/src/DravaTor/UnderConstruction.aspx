<%@ Page Language="C#" Inherits="DravaTor.UnderConstruction" AutoEventWireup="false" %>
<html>
<head><title></title></head>
<body>
<asp:Literal id="l" runat="server" />
</body>
</html>
