<%@ Page Title="Change Password" Language="C#" MasterPageFile="~/Site.master" Inherits="Account_ChangePassword" %>
<asp:Content ID="BodyContent" runat="server" ContentPlaceHolderID="MainContent">
    <h2><asp:Localize ID="lTitle" runat="server" Text="Change Password" /></h2>
    <p><asp:Localize ID="lMessage" runat="server" Text="Use the form below to change your password." /></p>
    <span class="failureNotification">
        <asp:Literal ID="FailureText" runat="server" Visible="false" Text="The current password is not correct." />
    </span>
    <asp:ValidationSummary ID="ChangeUserPasswordValidationSummary" runat="server" CssClass="failureNotification" ValidationGroup="ChangeUserPasswordValidationGroup" />
    <fieldset>
        <legend><asp:Localize ID="lLegend" runat="server" Text="Account Information" /></legend>
        <p>
            <asp:Label ID="CurrentPasswordLabel" runat="server" AssociatedControlID="CurrentPassword">Old Password:</asp:Label>
            <asp:TextBox ID="CurrentPassword" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="CurrentPasswordRequired" runat="server" ControlToValidate="CurrentPassword" CssClass="failureNotification"
                ErrorMessage="Password is required." Text="*" ValidationGroup="ChangeUserPasswordValidationGroup" />
        </p>
        <p>
            <asp:Label ID="NewPasswordLabel" runat="server" AssociatedControlID="NewPassword">New Password:</asp:Label>
            <asp:TextBox ID="NewPassword" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="NewPasswordRequired" runat="server" ControlToValidate="NewPassword" CssClass="failureNotification"
                ErrorMessage="New Password is required." Text="*" ValidationGroup="ChangeUserPasswordValidationGroup" />
        </p>
        <p>
            <asp:Label ID="ConfirmNewPasswordLabel" runat="server" AssociatedControlID="ConfirmNewPassword">Confirm New Password:</asp:Label>
            <asp:TextBox ID="ConfirmNewPassword" runat="server" TextMode="Password" />
            <asp:RequiredFieldValidator ID="ConfirmNewPasswordRequired" runat="server" ControlToValidate="ConfirmNewPassword" CssClass="failureNotification"
                Display="Dynamic" ErrorMessage="Confirm New Password is required." Text="*" ValidationGroup="ChangeUserPasswordValidationGroup" />
            <asp:CompareValidator ID="NewPasswordCompare" runat="server" ControlToCompare="NewPassword" ControlToValidate="ConfirmNewPassword" CssClass="failureNotification"
                Display="Dynamic" ErrorMessage="The Confirm New Password must match the New Password entry." Text="*" ValidationGroup="ChangeUserPasswordValidationGroup" />
        </p>
    </fieldset>
    <asp:Button ID="ChangePasswordButton" runat="server" Text="Change Password" OnClick="ChangePasswordButton_OnClick" ValidationGroup="ChangeUserPasswordValidationGroup" />
</asp:Content>
