/// <summary>
/// Serves an XML document kept in session as a one-time file download, named after the "Report"
/// query value with a .lic extension. On a first load, if the session holds the document, it is
/// removed from session, written out as ASCII bytes, and the response ends. Otherwise the page
/// renders, and its timer tick reloads the same URL to repeat that check.
/// </summary>
public class XML : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    protected System.Web.UI.ScriptManager smXML;
    protected System.Web.UI.Timer tmReload;
    protected System.Web.UI.WebControls.Label lbWaitXML;
    protected System.Web.UI.UpdatePanel upXML;
    protected System.Web.UI.HtmlControls.HtmlForm fmXML;

    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }

    protected System.Web.HttpApplication ApplicationInstance {
        get {
            return ((System.Web.HttpApplication)(this.Context.ApplicationInstance));
        }
    }

    protected void Page_Load(object sender, System.EventArgs e) {
        if (((!this.IsPostBack) 
                    && (this.Request.QueryString["Report"] != null))) {
            string RTitle = this.Request.QueryString["Report"].ToString();
            // The session key is the report title plus "XML", so Report=Acme reads the key
            // "AcmeXML".
            if ((this.Session[RTitle + "XML"] != null)) {
                System.Xml.XmlDocument XMLReport = ((System.Xml.XmlDocument)(this.Session[RTitle + "XML"]));
                // Removing the entry before writing makes the download one-shot, so a repeated
                // request finds nothing and renders the page.
                this.Session.Remove((RTitle + "XML"));
                this.Response.Clear();
                this.Response.AddHeader("Content-Disposition", ("attachment; filename=" 
                                + (RTitle + ".lic")));
                // One byte per character under ASCII, so the character count of OuterXml equals
                // the byte count written below.
                this.Response.AddHeader("Content-Length", XMLReport.OuterXml.Length.ToString());
                this.Response.ContentType = "application/octet-stream";
                this.Response.Charset = "UTF-8";
                this.Response.BinaryWrite(System.Text.Encoding.ASCII.GetBytes(XMLReport.OuterXml));
                // Ending here keeps the page's own markup out of the downloaded file.
                this.Response.End();
            }
        }
    }

    protected void tmReload_OnTick(object sender, System.EventArgs e) {
        this.tmReload.Enabled = false;
        // Redirecting issues a fresh GET, so IsPostBack is false and Page_Load checks the session
        // again.
        this.Response.Redirect(this.Request.Url.ToString());
    }
}
