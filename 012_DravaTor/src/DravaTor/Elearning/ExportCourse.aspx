<%@ Page Language="C#" Inherits="DravaTor.Elearning.ExportCourse" AutoEventWireup="false" %>
