<%@ Application Inherits="Uploader.MvcApplication" Language="C#" %>
