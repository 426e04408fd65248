<%@ Page Language="C#" Inherits="DravaTor.Gallery.Thumbnail" AutoEventWireup="false" %>
