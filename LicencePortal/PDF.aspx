<%@ Page Language="C#" Inherits="PDF" %>
