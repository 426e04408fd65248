<%@ Page Language="C#" Inherits="DravaTor.Save" AutoEventWireup="false" %>
