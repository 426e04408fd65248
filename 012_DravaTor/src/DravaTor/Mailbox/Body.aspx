<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Body" AutoEventWireup="false" %>
