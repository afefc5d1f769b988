using System;
using System.Web.Profile;
using System.Web.SessionState;

public class About : System.Web.UI.Page, IRequiresSessionState
{
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)this.Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }

    new public SiteMaster Master
    {
        get { return (SiteMaster)base.Master; }
    }
    
    protected void Page_Init(object sender, EventArgs e)
    {
        Master.SelectedMenu("About");
    }
}
