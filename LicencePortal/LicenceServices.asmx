<%@ WebService Language="C#" Class="LicenceServices" %>
