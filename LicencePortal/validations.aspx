<%@ Page Title="Validations" Language="C#" MasterPageFile="~/Site.master" Inherits="Validations" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2>Validations</h2>
    <asp:GridView ID="ValidationsGrid" runat="server" AutoGenerateColumns="true" />
</asp:Content>
