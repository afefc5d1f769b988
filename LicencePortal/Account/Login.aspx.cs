/*
 * Handles the login button by matching the typed name and password against the User elements of
 * Users.xml under App_Data, then filling the session with the user's role and scope before handing
 * off to forms authentication. A partner gets its ISO from a data query keyed on its partner code,
 * while a distributor reads ISO straight from its user element. An admin may also get a
 * users-management flag. When a required piece is missing, the identity keys set so far are
 * removed and a failure message is shown instead of redirecting.
 */
using System;
using System.Collections.Specialized;
using System.Web.UI;
using System.Xml;
 
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls;

public partial class Account_Login : System.Web.UI.Page
{
	protected void LoginButton_OnClick(object sender, EventArgs e)
	{
		Session.RemoveAll();	//pulisce la sessione non sapendo chi si è connesso

		string userName = UserName.Text;

		XmlDocument myusers = new XmlDocument();
		myusers.Load(MapPath("~") + @"\App_Data\Users.xml");
		
		XmlNode node = null;
		// The first User whose Name equals the typed name exactly, with case counted, is used, and
		// any later duplicates are ignored.
		foreach (XmlNode user in myusers.SelectNodes("/Users/User"))
		{
			if (user.Attributes["Name"] != null && user.Attributes["Name"].Value == userName)
			{
				node = user;
				break;
			}
		}
		// A login goes ahead only with a matching node, a Password attribute accepted by
		// MagoWrapper.IsPassword and a non-empty Role. Anything else falls through to the failure
		// text at the end.
		if (node != null && node.Attributes["Password"] != null && MagoWrapper.IsPassword(node.Attributes["Password"].Value, Password.Text) && node.Attributes["Role"] != null && node.Attributes["Role"].Value != "")
		{
            Session["User"] = userName;
			string role = node.Attributes["Role"].Value;

			Session["Role"] = role;
			Session.Remove("ISO");
			Session.Remove("Partner");
			Session.Remove("CustomerCode");
			Session["UsersManagement"] = false;

			if (MagoWrapper.IsPartner(role))
            {
				if (node.Attributes["Partner"] == null || node.Attributes["Partner"].Value == "")
				{
                    Session.Remove("User");
                    Session.Remove("Role");
					Session.Remove("UsersManagement");
					FailureText.Text = GetLocalResourceObject("InvalidPartner").ToString();
					FailureText.Visible = true;
					return;
				}

				Session["Partner"] = node.Attributes["Partner"].Value;

				int nResult = 0;
				int nTaskBuilderPort = 0;
				NameValueCollection filter = new NameValueCollection();
				filter.Add("AskCustSuppType", "3211264");
				filter.Add("AskCustSupp", node.Attributes["Partner"].Value);
				// The out values nResult and nTaskBuilderPort are passed to
				// Master.SetMagoNetError. When that call returns true, or no document comes back,
				// the XML is not read and ISO stays unset.
				XmlDocument xmlDoc = MagoWrapper.GetData(	role, 
															MagoWrapper.GetRolePassword(Server, role), 
															String.Empty,
															node.Attributes["Partner"].Value, 
															"webCompanies",	//	webCompanies
															filter, 
															out nResult, 
															out nTaskBuilderPort,
															null);
				// Controllo ISO vuoto altrimenti errore mago.net
				if (!Master.SetMagoNetError(nResult, nTaskBuilderPort) && xmlDoc != null)
				{
					XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
					nsmgr.AddNamespace("maxs", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webCompanies.xsd");
					// Only the first Row is read, and its ISO child supplies the partner's ISO.
					XmlNode headerItem = xmlDoc.DocumentElement.SelectSingleNode("maxs:ReportData/maxs:Table139/maxs:Row", nsmgr);
					if (headerItem != null)
					   Session["ISO"] = headerItem["maxs:ISO"].InnerText;
				}
				// ISO was removed above, so a failed query, a missing row or a blank ISO all end
				// here in the InvalidPartner failure.
				if (String.IsNullOrWhiteSpace((string)Session["ISO"]))
                {
                    Session.Remove("User");
                    Session.Remove("Role");
					Session.Remove("Partner");
					Session.Remove("ISO");
					Session.Remove("UsersManagement");
					FailureText.Text = GetLocalResourceObject("InvalidPartner").ToString();
					FailureText.Visible = true;
					return;
				}
			}
			else if (MagoWrapper.IsDistributor(role))
			{
				if (node.Attributes["ISO"] == null || node.Attributes["ISO"].Value == "")
				{
                    Session.Remove("User");
                    Session.Remove("Role");
					Session.Remove("UsersManagement");
					FailureText.Text = GetLocalResourceObject("InvalidDistributor").ToString();
					FailureText.Visible = true;
					return;
				}

				Session["ISO"] = node.Attributes["ISO"].Value;
			}
			else if (MagoWrapper.IsAdmin(role) && node.Attributes["UsersManagement"] != null && Boolean.TryParse(node.Attributes["UsersManagement"].Value, out bool usersManagement))
				Session["UsersManagement"] = usersManagement;

			// Nel caso in cui non ci fosse proprietà per il customercode nel Users.xml non devo farlo vedere
			if (node.Attributes["CustomerCode"] != null && Boolean.TryParse(node.Attributes["CustomerCode"].Value, out bool customerCode))
				Session["CustomerCode"] = customerCode;
			else
				Session["CustomerCode"] = false;

            // Passing false issues a session-only authentication cookie, and the user is then
            // redirected away from the login page.
            FormsAuthentication.RedirectFromLoginPage(userName, false);
			return;
		}
		// This is reached for an unknown user, a wrong password or an empty role.
		FailureText.Visible = true;
	}
}
