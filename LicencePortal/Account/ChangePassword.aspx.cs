/*
 * Changes the session user's password: finds their Name entry in App_Data/Users.xml, checks the
 * current password with MagoWrapper.IsPassword, backs up the file, then saves HashPassword of the
 * new one and redirects home; otherwise shows FailureText.
 */
using System;
using System.Xml;
using System.IO;

public partial class Account_ChangePassword : System.Web.UI.Page
{
    protected void ChangePasswordButton_OnClick(object sender, EventArgs e)
    {
        if (!IsValid)
            return;
        // Throws if the session holds no user.
        string userId = Session["User"].ToString();
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.Load(Server.MapPath("~") + "\\App_Data\\Users.xml");
        XmlNode user = null;
        // The first User whose Name matches the session value is taken.
        foreach (XmlNode node in doc.SelectNodes("/Users/User"))
        {
            if (node.Attributes != null && node.Attributes["Name"] != null && node.Attributes["Name"].Value == userId)
            {
                user = node;
                break;
            }
        }
        if (user != null && user.Attributes["Password"] != null && MagoWrapper.IsPassword(user.Attributes["Password"].Value, CurrentPassword.Text))
        {
            // The backup name is the sortable timestamp with separators removed, so
            // yyyy-MM-ddTHH:mm:ss becomes yyyyMMddHHmmss, and copies made in the same second
            // overwrite each other.
            File.Copy(Server.MapPath("~") + "\\App_Data\\Users.xml", Server.MapPath("~") + "\\App_Data\\Users_" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace("T", "").Replace(":", "") + ".xml", true);
            if (user.Attributes["Password"] == null)
            {
                user.Attributes.Append(doc.CreateAttribute("Password"));
            }
            user.Attributes["Password"].Value = MagoWrapper.HashPassword(NewPassword.Text);
            doc.Save(Server.MapPath("~") + "\\App_Data\\Users.xml");
            Response.Redirect("~/Default.aspx");
        }
        else
        {
            FailureText.Visible = true;
        }
    }
}
