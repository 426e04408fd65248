<%@ Page Language="C#" Inherits="DravaTor.Form_C" AutoEventWireup="false" %>
