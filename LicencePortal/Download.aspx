<%@ Page Language="C#" Inherits="Download" %>
