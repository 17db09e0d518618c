<%@ Application Codebehind="Global.asax.cs" Inherits="IxneTor.MvcApplication" Language="C#" %>
