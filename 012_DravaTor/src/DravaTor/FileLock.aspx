<%@ Page Language="C#" Inherits="DravaTor.FileLock" AutoEventWireup="false" %>
