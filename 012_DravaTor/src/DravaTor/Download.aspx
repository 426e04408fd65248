<%@ Page Language="C#" Inherits="DravaTor.Download_Page" AutoEventWireup="false" %>
