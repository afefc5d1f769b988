<%@ Page Title="Log In" Language="C#" MasterPageFile="~/Site.master" Inherits="Account_Login" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2>Log In</h2>
    <p>Please enter your user name and password.</p>
    <span class="failureNotification">
        <asp:Literal ID="FailureText" runat="server" Visible="false" Text="Your login attempt was not successful. Please try again." />
    </span>
    <fieldset>
        <legend>Account Information</legend>
        <p>
            <asp:Label ID="UserNameLabel" runat="server" AssociatedControlID="UserName">User name:</asp:Label>
            <asp:TextBox ID="UserName" runat="server" />
        </p>
        <p>
            <asp:Label ID="PasswordLabel" runat="server" AssociatedControlID="Password">Password:</asp:Label>
            <asp:TextBox ID="Password" runat="server" TextMode="Password" />
        </p>
    </fieldset>
    <asp:Button ID="LoginButton" runat="server" Text="Log In" OnClick="LoginButton_OnClick" />
</asp:Content>
