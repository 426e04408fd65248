<%@ Page Language="C#" Inherits="DravaTor.SaveTab" AutoEventWireup="false" %>
