<%@ Page Language="C#" Inherits="DravaTor.SaveMap" AutoEventWireup="false" %>
