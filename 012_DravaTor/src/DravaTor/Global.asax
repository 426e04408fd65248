<%@ Application Inherits="DravaTor.Global" Language="C#" %>
