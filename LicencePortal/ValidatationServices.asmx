<%@ WebService Language="C#" Class="ValidatationServices" %>
