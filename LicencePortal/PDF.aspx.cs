using System;

/// <summary>Serves the licences PDF that Default keeps in Session["LicencesPDF"].</summary>
public class PDF : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        byte[] pdf = (byte[])Session["LicencesPDF"];
        if (pdf == null)
        {
            Response.StatusCode = 404;
            Response.End();
        }
        Response.ContentType = "application/pdf";
        Response.BinaryWrite(pdf);
        Response.End();
    }
}
