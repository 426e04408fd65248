<%@ WebService Language="C#" Class="DravaTor.WebService" %>
