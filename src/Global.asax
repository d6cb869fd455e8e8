<%@ Application Codebehind="Global.asax.cs" Inherits="fyp.MvcApplication" Language="C#" %>
