using System;
using System.IO;
using System.Text;

/// <summary>
/// Serves, once, what a page keeps in Session for download: with ?XLS=R the workbook Session[R + "XLS"] as R.xls (Default's
/// licences), else the file that Session["PendingDownloadAttachment"] names (Pending's note attachments).
/// </summary>
public class Download : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        string report = Request.QueryString["XLS"];
        string key = report != null ? report + "XLS" : "PendingDownloadAttachment";
        string content = (string)Session[key];
        Session.Remove(key);
        if (content == null || (report == null && !File.Exists(content)))
        {
            Response.StatusCode = 404;
            Response.End();
        }
        Response.ContentType = report != null ? "application/vnd.ms-excel" : "application/octet-stream";
        Response.AddHeader("Content-Disposition", "attachment; filename=\"" + (report != null ? report + ".xls" : Path.GetFileName(content)) + "\"");
        Response.BinaryWrite(report != null ? Encoding.UTF8.GetBytes(content) : File.ReadAllBytes(content));
        Response.End();
    }
}
