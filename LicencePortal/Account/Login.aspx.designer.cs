public partial class Account_Login
{
    protected System.Web.UI.WebControls.Literal FailureText;
    protected System.Web.UI.WebControls.TextBox UserName;
    protected System.Web.UI.WebControls.TextBox Password;
    public new SiteMaster Master { get { return (SiteMaster)base.Master; } }
}
