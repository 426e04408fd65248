<%@ Page Language="C#" Inherits="DravaTor.Mailbox.Attachment" AutoEventWireup="false" %>
