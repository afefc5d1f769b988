/*
 * Web page that, on init, has its SiteMaster mark the About menu item; the other properties give
 * typed access to profile and application.
 */
using System;
using System.Web.Profile;
using System.Web.SessionState;

public class About : System.Web.UI.Page, IRequiresSessionState
{
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)this.Context.Profile; }
    }

    protected System.Web.HttpApplication ApplicationInstance
    {
        get { return (System.Web.HttpApplication)this.Context.ApplicationInstance; }
    }

    /// <summary>
    /// The cast throws if the page's master page is not a SiteMaster.
    /// </summary>
    new public SiteMaster Master
    {
        get { return (SiteMaster)base.Master; }
    }
    
    protected void Page_Init(object sender, EventArgs e)
    {
        Master.SelectedMenu("About");
    }
}
