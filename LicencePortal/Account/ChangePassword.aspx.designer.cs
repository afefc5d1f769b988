public partial class Account_ChangePassword
{
    protected System.Web.UI.WebControls.Localize lTitle;
    protected System.Web.UI.WebControls.Localize lMessage;
    protected System.Web.UI.WebControls.Literal FailureText;
    protected System.Web.UI.WebControls.ValidationSummary ChangeUserPasswordValidationSummary;
    protected System.Web.UI.WebControls.Localize lLegend;
    protected System.Web.UI.WebControls.Label CurrentPasswordLabel;
    protected System.Web.UI.WebControls.TextBox CurrentPassword;
    protected System.Web.UI.WebControls.RequiredFieldValidator CurrentPasswordRequired;
    protected System.Web.UI.WebControls.Label NewPasswordLabel;
    protected System.Web.UI.WebControls.TextBox NewPassword;
    protected System.Web.UI.WebControls.RequiredFieldValidator NewPasswordRequired;
    protected System.Web.UI.WebControls.Label ConfirmNewPasswordLabel;
    protected System.Web.UI.WebControls.TextBox ConfirmNewPassword;
    protected System.Web.UI.WebControls.RequiredFieldValidator ConfirmNewPasswordRequired;
    protected System.Web.UI.WebControls.CompareValidator NewPasswordCompare;
    protected System.Web.UI.WebControls.Button ChangePasswordButton;
}
