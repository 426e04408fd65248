<%@ Page Language="C#" Inherits="DravaTor.TestError" AutoEventWireup="false" %>
<html><head><title></title></head><body></body></html>
