<%@ WebService Language="C#" Class="DravaTor.FileUpload.WebService" %>
