<%@ Application Codebehind="Global.asax.cs" Inherits="GenericPrincipalApp.Global" %>
