/*
 * On every page load, asks a SOAP service for the signed-in user's validations and binds the
 * returned table to the grid.
 */
using System;
using System.Web.UI.WebControls;
using ValidationServices;
using System.Data;

public partial class Validations : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        ValidationServices.ValidatationServicesSoapClient myWebService = new ValidatationServicesSoapClient();
        DataTable dt = myWebService.GetValidations(Context.User.Identity.Name,false);
        myWebService.Close();
        // A null result skips binding, leaving the grid without data.
        if (dt != null)
        {
            ValidationsGrid.DataSource = dt;
            ValidationsGrid.DataBind();
        }
    }
}
