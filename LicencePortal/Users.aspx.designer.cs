public partial class Users
{
    protected System.Web.UI.WebControls.XmlDataSource xdsUsers;
    protected System.Web.UI.WebControls.XmlDataSource xdsISO;
    protected System.Web.UI.WebControls.Panel pnUsers;
    protected System.Web.UI.WebControls.GridView gvUsers;
    protected System.Web.UI.WebControls.TextBox tbUser;
    protected System.Web.UI.WebControls.TextBox tbPassword;
    protected System.Web.UI.WebControls.TextBox tbConfirmPassword;
    protected System.Web.UI.WebControls.DropDownList ddRole;
    protected System.Web.UI.WebControls.DropDownList ddISO;
    protected System.Web.UI.WebControls.TextBox tbPartner;
    protected System.Web.UI.WebControls.CheckBox cbCustomerCode;
    protected System.Web.UI.WebControls.CheckBox cbUsersManagement;
    public new SiteMaster Master { get { return (SiteMaster)base.Master; } }
}
