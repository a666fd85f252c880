<%@ Application Codebehind="Global.asax.cs" Inherits="AlviZo.Web.MvcApplication" Language="C#" %>
