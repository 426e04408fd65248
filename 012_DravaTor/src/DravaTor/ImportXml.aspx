<%@ Page Language="C#" Inherits="DravaTor.ImportXml" AutoEventWireup="false" %>
