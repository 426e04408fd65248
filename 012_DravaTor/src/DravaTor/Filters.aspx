<%@ Page Language="C#" Inherits="DravaTor.Filters" AutoEventWireup="false" %>
