<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Source" AutoEventWireup="false" %>
