<%@ Page Title="Change Password" Language="C#" MasterPageFile="~/Site.master" Inherits="Account_ChangePasswordSuccess" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2>Change Password</h2>
    <p>Your password has been changed successfully.</p>
</asp:Content>
