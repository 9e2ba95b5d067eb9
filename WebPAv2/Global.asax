<%@ Application Codebehind="src/Global.asax.cs" Inherits="WebPAv2.MvcApplication" Language="C#" %>
