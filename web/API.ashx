<%@ WebHandler Language="C#" Class="API" %>
