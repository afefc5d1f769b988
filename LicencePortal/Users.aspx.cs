/*
 * Code-behind for an administrator page that lists users from an XML document, edits them in a
 * form and saves changes to App_Data\Users.xml. The grid selection drives ShowUserData, which
 * copies one user element into the form; SetRoleDefault then enables or clears the role-specific
 * fields. Save and delete each copy Users.xml to a timestamped backup before writing, and end with
 * a redirect that reloads the page. Deletion takes two steps: btDelete_Click asks the master page
 * for confirmation, and the master page calls back through Master_ConfirmationYES. The master page
 * also reports company searches back through Master_SearchCompanySelected.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Xml;
using System.Collections.Specialized;

public partial class Users : System.Web.UI.Page
{
    protected void Page_PreInit(Object sender, EventArgs e)
    {
        // Event handlers on the master page are not kept between requests, so both subscriptions
        // are made again on every request. PreInit is the earliest point where they can be
        // attached before the master page raises its events.
        this.Master.SelectedMenu("Users");
        this.Master.SearchCompanySelected += new EventHandler<SelectCompanyEventArgs>(this.Master_SearchCompanySelected);
        this.Master.ConfirmationYES += new EventHandler<ConfirmationEventArgs>(this.Master_ConfirmationYES);
        // ShowUserData uses the same UsersGridSize to turn a page-relative selection into a
        // document row, so the two values must stay equal.
        this.gvUsers.PageSize = this.Master.UsersGridSize;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Retrieve user role
        string userRole = MagoWrapper.GetRole(Session, Server);

        // Allow page access only to Administrator
        if (MagoWrapper.IsAdmin(userRole))
        {
            // All binding happens only on the first request. On postbacks the controls keep their
            // state, and the event handlers refresh the form themselves.
            if (!this.IsPostBack)
            {
                this.Master.LoadISO();

                // LoadISO is called first; if the session then holds an xmlISO document, its XML
                // becomes the data for xdsISO.
                if (Session["xmlISO"] != null)
                {
                    this.xdsISO.Data = ((XmlDocument)Session["xmlISO"]).InnerXml;
                    this.xdsISO.DataBind();
                }

                this.ddISO.DataBind();
                // The blank item is inserted after DataBind so that binding cannot remove it. Its
                // empty value is what SetRoleDefault and the blank form select to mean "no ISO".
                this.ddISO.Items.Insert(0, new System.Web.UI.WebControls.ListItem(string.Empty, string.Empty));
                this.ddRole.DataBind();
                this.gvUsers.DataBind();
                // Starting on page 0 with row 0 selected makes the form show the first user in the
                // document when the page opens.
                this.gvUsers.PageIndex = 0;
                this.gvUsers.SelectedIndex = 0;
                this.ShowUserData();
            }
        }
        else
        {
            // Hide data
            this.pnUsers.Visible = false;
        }
    }

    #region Private methods

    /// <summary>
    /// Fills the form from the user element behind the grid selection, or clears the form when no
    /// element matches.
    /// </summary>
    private void ShowUserData()
    {
        // Calculate absolute row number
        int absoluteSelectedRow = this.gvUsers.PageIndex * this.Master.UsersGridSize + this.gvUsers.SelectedIndex;

        // Show users details
        XmlDocument xmlDocument = this.xdsUsers.GetXmlDocument();

        // The grid row is mapped to the document by position, so grid order must match the order
        // of the root's child nodes. Example: page 2, page size 10 and selected row 3 give child
        // index 23. An index of -1 or one past the end goes to the blank-form branch below.
        if (xmlDocument != null && absoluteSelectedRow >= 0 && absoluteSelectedRow < xmlDocument.DocumentElement.ChildNodes.Count)
        {
            XmlNode userNode = xmlDocument.DocumentElement.ChildNodes[absoluteSelectedRow];

            if (userNode.Attributes["Name"] != null)
            {
                this.tbUser.Text = userNode.Attributes["Name"].Value;
            }
            else
            {
                this.tbUser.Text = string.Empty;
            }

            if (userNode.Attributes["Password"] != null)
            {
                this.tbPassword.Text = userNode.Attributes["Password"].Value;
            }
            else
            {
                this.tbPassword.Text = string.Empty;
            }

            if (userNode.Attributes["Role"] != null)
            {
                this.ddRole.SelectedValue = userNode.Attributes["Role"].Value;
            }
            else
            {
                // A user with no Role attribute is shown as "webPartner".
                this.ddRole.SelectedValue = "webPartner";
            }

            // SetRoleDefault has to run before Partner and ISO are read, because it sets the
            // Enabled flags that decide whether those attributes are loaded.
            this.SetRoleDefault();

            if ((this.tbPartner.Enabled) && (userNode.Attributes["Partner"] != null))
            {
                this.tbPartner.Text = userNode.Attributes["Partner"].Value;
            }

            if ((this.ddISO.Enabled) && (userNode.Attributes["ISO"] != null))
            {
                this.ddISO.SelectedValue = userNode.Attributes["ISO"].Value;
            }

            bool boolValue;

            // The box is checked only when CustomerCode parses as the Boolean true. A missing
            // attribute, text that will not parse, or "False" all leave it unchecked.
            if (userNode.Attributes["CustomerCode"] != null && Boolean.TryParse(userNode.Attributes["CustomerCode"].Value, out boolValue) && boolValue != false)
            {
                this.cbCustomerCode.Checked = true;
            }
            else
            {
                this.cbCustomerCode.Checked = false;
            }

            // The stored value is used only while the role allows user management. In every other
            // case the box is unchecked.
            if ((this.cbUsersManagement.Enabled) && userNode.Attributes["UsersManagement"] != null && Boolean.TryParse(userNode.Attributes["UsersManagement"].Value, out boolValue))
            {
                if (boolValue)
                {
                    this.cbUsersManagement.Checked = true;
                }
                else
                {
                    this.cbUsersManagement.Checked = false;
                }
            }
            else
            {
                this.cbUsersManagement.Checked = false;
            }
        }
        else
        {
            // For a new user, every field is reset to its default and the role is set to
            // "webPartner".
            this.tbUser.Text = string.Empty;
            this.tbPassword.Text = string.Empty;
            this.ddRole.SelectedValue = "webPartner";
            this.tbPartner.Text = string.Empty;
            this.ddISO.SelectedValue = string.Empty;
            this.cbCustomerCode.Checked = false;
            this.cbUsersManagement.Checked = false;
            this.SetRoleDefault();
        }
    }

    /// <summary>
    /// Applies the field rules for the role currently selected in ddRole. Administrator: no partner
    /// or ISO, and user management is editable. Distributor: ISO only. Partner: partner code only.
    /// A role that matches none of these leaves the fields as they are.
    /// </summary>
    private void SetRoleDefault()
    {
        if (MagoWrapper.IsAdmin(this.ddRole.SelectedValue))
        {
            this.tbPartner.Text = string.Empty;
            this.tbPartner.Enabled = false;
            this.tbPartner.CssClass = "readonly";
            this.ddISO.SelectedValue = string.Empty;
            this.ddISO.Enabled = false;
            this.ddISO.CssClass = "readonly";

            this.cbUsersManagement.Enabled = true;
            this.cbUsersManagement.CssClass = string.Empty;
        }
        else if (MagoWrapper.IsDistributor(this.ddRole.SelectedValue))
        {
            this.tbPartner.Text = string.Empty;
            this.tbPartner.Enabled = false;
            this.tbPartner.CssClass = "readonly";
            this.ddISO.Enabled = true;
            this.ddISO.CssClass = string.Empty;

            // Unchecking the box before disabling it means that saving as a non-administrator
            // stores UsersManagement as False.
            this.cbUsersManagement.Checked = false;
            this.cbUsersManagement.Enabled = false;
            this.cbUsersManagement.CssClass = "readonly";
        }
        else if (MagoWrapper.IsPartner(this.ddRole.SelectedValue))
        {
            this.tbPartner.Enabled = true;
            this.tbPartner.CssClass = string.Empty;
            this.ddISO.SelectedValue = string.Empty;
            this.ddISO.Enabled = false;
            this.ddISO.CssClass = "readonly";

            this.cbUsersManagement.Checked = false;
            this.cbUsersManagement.Enabled = false;
            this.cbUsersManagement.CssClass = "readonly";
        }
    }

    /// <summary>
    /// Returns the first /Users/User element whose Name matches exactly, using ordinal and
    /// case-sensitive comparison. Returns null when no element matches.
    /// </summary>
    private static XmlNode FindUserNode(XmlDocument xmlDocument, string user)
    {
        XmlNodeList userNodes = xmlDocument.SelectNodes("/Users/User");

        if (userNodes != null)
        {
            foreach (XmlNode node in userNodes)
            {
                if (node.Attributes != null && node.Attributes["Name"] != null && node.Attributes["Name"].Value == user)
                {
                    return node;
                }
            }
        }

        return null;
    }

    #endregion

    protected void gvUsers_PageIndexChanging(object sender, System.Web.UI.WebControls.GridViewPageEventArgs e)
    {
        // The new page index must be set before ShowUserData runs, because that method reads
        // PageIndex to locate the row.
        this.gvUsers.PageIndex = e.NewPageIndex;
        this.ShowUserData();
    }

    protected void gvUsers_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.ShowUserData();
    }

    protected void ddRole_SelectedIndexChanged(object sender, EventArgs e)
    {
        this.SetRoleDefault();
    }

    protected void btPartnerSearch_Click(object sender, EventArgs e)
    {
        // The master page runs the search. The chosen code comes back through
        // Master_SearchCompanySelected.
        this.Master.SearchCompany(MagoWrapper.CompanyTypes.Partner, this.tbPartner.Text);
    }

    protected void Master_SearchCompanySelected(object sender, SelectCompanyEventArgs e)
    {
        // Only a Partner result fills a field. A result of None, or any other company type,
        // changes nothing.
        if (e.CompanyType != MagoWrapper.CompanyTypes.None)
        {
            switch (e.CompanyType)
            {
                case MagoWrapper.CompanyTypes.Partner:
                    this.tbPartner.Text = e.Code;
                    break;
                default:
                    break;
            }
        }
    }

    protected void btNew_Click(object sender, EventArgs e)
    {
        // Clearing the selection prepares the form for a new user. On page 0 the computed row is
        // -1, which gives the blank form.
        this.gvUsers.SelectedIndex = -1;
        this.ShowUserData();
    }

    protected void btDelete_Click(object sender, EventArgs e)
    {
        // The user is found by the name in the text box, not by the grid selection. If that name
        // is unknown or empty, the page just reloads.
        string user = this.tbUser.Text;

        if (!string.IsNullOrWhiteSpace(user))
        {
            XmlDocument xmlDocument = this.xdsUsers.GetXmlDocument();
            XmlNode userNode = FindUserNode(xmlDocument, user);

            if (userNode != null)
            {
                NameValueCollection parameters = new NameValueCollection();
                parameters.Add("User", user);
                // The user name goes into the parameters so the confirmation callback can find the
                // element again on a later request. The message text is a resource format string,
                // and the name fills its {0}.
                this.Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.DeleteUser, parameters, GetLocalResourceObject("DeleteUserTitle").ToString(), string.Format(GetLocalResourceObject("DeleteUserMessage").ToString(), user));
                return;
            }
        }

        // Passing true to Redirect ends the response here.
        Response.Redirect("~/Users.aspx", true);
    }

    protected void btSave_Click(object sender, EventArgs e)
    {
        //Check for missing parameters
        string err = string.Empty;
        // Every failed check adds its message to err, and the messages are joined with "<br/>".
        // The user then sees all problems together in one dialog.
        if (string.IsNullOrWhiteSpace(this.tbUser.Text))
        {
            err += this.GetLocalResourceObject("BadUser_MissingUser").ToString() + "<br/>";
        }
        // Partner and ISO are required only while their fields are enabled, which means only for
        // the roles that use them.
        if ((this.tbPartner.Enabled) && (string.IsNullOrWhiteSpace(this.tbPartner.Text)))
        {
            err += this.GetLocalResourceObject("BadUser_MissingPartner").ToString() + "<br/>";
        }
        if ((this.ddISO.Enabled) && (string.IsNullOrWhiteSpace(this.ddISO.Text)))
        {
            err += this.GetLocalResourceObject("BadUser_MissingISO").ToString() + "<br/>";
        }
        if (string.IsNullOrWhiteSpace(this.tbPassword.Text))
        {
            err += this.GetLocalResourceObject("BadUser_MissingPassword").ToString() + "<br/>";
        }
        else if (this.tbPassword.Text != this.tbConfirmPassword.Text)
        {
            err += this.GetLocalResourceObject("BadUser_PasswordDifferent").ToString() + "<br/>";
        }
        if (!string.IsNullOrWhiteSpace(err))
        {
            // ConfirmationType None is used to show this as a message, so Master_ConfirmationYES
            // takes no action for it.
            this.Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.None, null, GetLocalResourceObject("BadUser").ToString(), err);
            return;
        }

        string user = this.tbUser.Text;

        if (!string.IsNullOrWhiteSpace(user))
        {
            // Backup
            System.IO.File.Copy(Server.MapPath("~") + @"\App_Data\Users.xml", Server.MapPath("~") + @"\App_Data\Users_" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace("T", "").Replace(":", "") + ".xml", true);

            // Save user
            XmlDocument xmlDocument = this.xdsUsers.GetXmlDocument();
            // Saving updates a user whose name already exists and adds a new element otherwise, so
            // names act as the key.
            XmlNode userNode = FindUserNode(xmlDocument, user);

            // If user isn't present, create a blank one
            if (userNode == null)
            {
                userNode = xmlDocument.CreateElement("User");
                xmlDocument.DocumentElement.AppendChild(userNode);
            }

            // Each attribute is created first if it is missing, so the assignment after it can
            // never work on a null attribute.
            if (userNode.Attributes["Name"] == null)
            {
                userNode.Attributes.Append(xmlDocument.CreateAttribute("Name"));
            }

            userNode.Attributes["Name"].Value = user;

            if (userNode.Attributes["Password"] == null)
            {
                userNode.Attributes.Append(xmlDocument.CreateAttribute("Password"));
            }

            // The password is run through MagoWrapper.HashPassword before it is stored.
            userNode.Attributes["Password"].Value = MagoWrapper.HashPassword(this.tbPassword.Text);

            if (userNode.Attributes["Role"] == null)
            {
                userNode.Attributes.Append(xmlDocument.CreateAttribute("Role"));
            }

            userNode.Attributes["Role"].Value = this.ddRole.SelectedValue;

            if (userNode.Attributes["Partner"] == null)
            {
                userNode.Attributes.Append(xmlDocument.CreateAttribute("Partner"));
            }

            // Partner and ISO are always written. For roles whose fields are disabled,
            // SetRoleDefault has already set them to empty strings.
            userNode.Attributes["Partner"].Value = this.tbPartner.Text;

            if (userNode.Attributes["ISO"] == null)
            {
                userNode.Attributes.Append(xmlDocument.CreateAttribute("ISO"));
            }

            userNode.Attributes["ISO"].Value = this.ddISO.SelectedValue;

            if (userNode.Attributes["CustomerCode"] == null)
            {
                userNode.Attributes.Append(xmlDocument.CreateAttribute("CustomerCode"));
            }

            // Boolean.ToString writes "True" or "False", and Boolean.TryParse in ShowUserData
            // reads these back.
            userNode.Attributes["CustomerCode"].Value = this.cbCustomerCode.Checked.ToString();

            if (userNode.Attributes["UsersManagement"] == null)
            {
                userNode.Attributes.Append(xmlDocument.CreateAttribute("UsersManagement"));
            }

            userNode.Attributes["UsersManagement"].Value = this.cbUsersManagement.Checked.ToString();

            xmlDocument.Save(Server.MapPath("~") + @"\App_Data\Users.xml");
        }

        Response.Redirect("~/Users.aspx", true);
    }

    /// <summary>
    /// This is the second step of deletion, started when the dialog from btDelete_Click is
    /// confirmed. The user is looked up again by the name passed in the parameters.
    /// </summary>
    protected void Master_ConfirmationYES(object sender, ConfirmationEventArgs e)
    {
        switch (e.ConfirmationType)
        {
            case MagoWrapper.ConfirmationTypes.DeleteUser:
                // Delete the user
                if (!string.IsNullOrWhiteSpace(e.ConfirmationParameters["User"]))
                {
                    // Backup
                    System.IO.File.Copy(Server.MapPath("~") + @"\App_Data\Users.xml", Server.MapPath("~") + @"\App_Data\Users_" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace("T", "").Replace(":", "") + ".xml", true);

                    XmlDocument xmlDocument = this.xdsUsers.GetXmlDocument();
                    XmlNode userNode = FindUserNode(xmlDocument, e.ConfirmationParameters["User"]);

                    // If the user no longer exists, nothing is removed and the page is not
                    // reloaded here. A backup copy has still been made.
                    if (userNode != null)
                    {
                        xmlDocument.DocumentElement.RemoveChild(userNode);
                        xmlDocument.Save(Server.MapPath("~") + @"\App_Data\Users.xml");
                        Response.Redirect("~/Users.aspx", true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Deletes up to six XML files from App_Data, skipping any that are not present, then reloads
    /// the page.
    /// </summary>
    protected void btClearCache_Click(object sender, EventArgs e)
    {
        // Remove ISO.xml
        if (System.IO.File.Exists(Server.MapPath("~") + @"\App_Data\ISO.xml"))
        {
            System.IO.File.Delete(Server.MapPath("~") + @"\App_Data\ISO.xml");
        }

        // Remove Categories.xml
        if (System.IO.File.Exists(Server.MapPath("~") + @"\App_Data\Categories.xml"))
        {
            System.IO.File.Delete(Server.MapPath("~") + @"\App_Data\Categories.xml");
        }

        // Remove Products.xml
        if (System.IO.File.Exists(Server.MapPath("~") + @"\App_Data\Products.xml"))
        {
            System.IO.File.Delete(Server.MapPath("~") + @"\App_Data\Products.xml");
        }

        // Remove Releases.xml
        if (System.IO.File.Exists(Server.MapPath("~") + @"\App_Data\Releases.xml"))
        {
            System.IO.File.Delete(Server.MapPath("~") + @"\App_Data\Releases.xml");
        }

        // Remove Editions.xml
        if (System.IO.File.Exists(Server.MapPath("~") + @"\App_Data\Editions.xml"))
        {
            System.IO.File.Delete(Server.MapPath("~") + @"\App_Data\Editions.xml");
        }

        // Remove Databases.xml
        if (System.IO.File.Exists(Server.MapPath("~") + @"\App_Data\Databases.xml"))
        {
            System.IO.File.Delete(Server.MapPath("~") + @"\App_Data\Databases.xml");
        }

        // Refresh page
        Response.Redirect("~/Users.aspx", true);
    }
}
