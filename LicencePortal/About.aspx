<%@ Page Title="About" Language="C#" MasterPageFile="~/Site.master" Inherits="About" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2>About</h2>
    <p>The licence portal: licences, their orders and notes, kept in Mago.net.</p>
</asp:Content>
