using System;
using System.Collections.Specialized;
using System.Xml;

/// <summary>
/// Serves a PDF: the licences PDF that Default keeps in Session["LicencesPDF"]; with ?Order=…&amp;Licence=…[&amp;SubLicence=…]
/// (Pending) the pending order as report webLicenceOrder prints it.
/// </summary>
public class PDF : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        byte[] pdf = (byte[])Session["LicencesPDF"];
        string order = Request.QueryString["Order"];
        if (order != null)
        {
            // only the orders of the pending folder
            if (!System.IO.Path.GetFullPath(order).StartsWith(System.IO.Path.GetFullPath(MagoWrapper.GetPendingPath(Session, Server, true)) + System.IO.Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
            {
                Response.StatusCode = 404;
                Response.End();
            }
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(System.IO.File.ReadAllText(order));
            string file = System.IO.Path.GetFileName(order);
            NameValueCollection parameters = new NameValueCollection
            {
                { "XMLOrderType", file.StartsWith("SubOrd") ? "SubLicence" : file.StartsWith("ItmOrd") ? "Items" : "Licence" },
                { "AskLicence", Request.QueryString["Licence"] },
                { "AskSubLicence", Request.QueryString["SubLicence"] },
                { "XMLOrder", "\"" + xml.DocumentElement.OuterXml + "\"" }
            };
            int loginManagerResult, taskBuilderPort;
            pdf = MagoWrapper.GetPDF(Session, Server, "webLicenceOrder", parameters, out loginManagerResult, out taskBuilderPort);
        }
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
