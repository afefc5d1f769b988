using System;
using System.Collections.Specialized;
using System.Web.UI.WebControls;

/// <summary>
/// The answer to the master's confirmation dialog: the type it was shown with and its parameters.
/// </summary>
public class ConfirmationEventArgs : EventArgs
{
    public MagoWrapper.ConfirmationTypes ConfirmationType;
    public NameValueCollection ConfirmationParameters;
}

/// <summary>
/// The portal's master page: the menu, the ScriptManager and the confirmation dialog that the pages open.
/// </summary>
public class SiteMaster : System.Web.UI.MasterPage
{
    protected Menu mnSite;
    protected Panel pnConfirmation;
    protected Label lbConfirmationTitle;
    protected Label lbConfirmationMessage;
    protected Button btConfirmationYES;
    protected Button btConfirmationNO;

    public event EventHandler<ConfirmationEventArgs> ConfirmationYES;
    public event EventHandler<ConfirmationEventArgs> ConfirmationNO;

    /// <summary>Selects the menu entry of the page.</summary>
    public void SelectedMenu(string Menu)
    {
        MenuItem item = mnSite.FindItem(Menu);
        if (item != null)
            item.Selected = true;
    }

    /// <summary>
    /// Shows the dialog: Yes and No for a question, OK only for None, ErrorMessage and WarningMessage.
    /// The answer raises ConfirmationYES or ConfirmationNO with the type and the parameters.
    /// </summary>
    public void ShowConfirmation(MagoWrapper.ConfirmationTypes ConfirmationType, NameValueCollection Parameters, string Title, string Message)
    {
        bool okOnly = ConfirmationType == MagoWrapper.ConfirmationTypes.None || ConfirmationType == MagoWrapper.ConfirmationTypes.ErrorMessage || ConfirmationType == MagoWrapper.ConfirmationTypes.WarningMessage;
        ViewState["ConfirmationType"] = ConfirmationType;
        ViewState["ConfirmationParameters"] = Parameters;
        lbConfirmationTitle.Text = Title;
        lbConfirmationMessage.Text = Message;
        btConfirmationYES.Visible = !okOnly;
        btConfirmationNO.Text = GetLocalResourceObject(okOnly ? "OK" : "No").ToString();
        pnConfirmation.Visible = true;
    }

    /// <summary>
    /// Shows the error of a call to Mago (MagoWrapper.GetData's results): the login manager's result, else the application services' port.
    /// </summary>
    /// <returns>true on error.</returns>
    public bool SetMagoNetError(int LoginManagerResult, int TaskBuilderPort)
    {
        if (LoginManagerResult != 0)
            ShowConfirmation(MagoWrapper.ConfirmationTypes.ErrorMessage, null, GetLocalResourceObject("MagoNetError").ToString(), string.Format(GetLocalResourceObject("LoginManagerError").ToString(), LoginManagerResult));
        else if (TaskBuilderPort <= 0)
            ShowConfirmation(MagoWrapper.ConfirmationTypes.ErrorMessage, null, GetLocalResourceObject("MagoNetError").ToString(), string.Format(GetLocalResourceObject("TbServicesError").ToString(), TaskBuilderPort));
        else
            return false;
        return true;
    }

    protected void btConfirmationYES_Click(object sender, EventArgs e)
    {
        Answer(ConfirmationYES);
    }

    protected void btConfirmationNO_Click(object sender, EventArgs e)
    {
        Answer(ConfirmationNO);
    }

    private void Answer(EventHandler<ConfirmationEventArgs> Handler)
    {
        pnConfirmation.Visible = false;
        if (Handler != null && ViewState["ConfirmationType"] != null)
            Handler(this, new ConfirmationEventArgs { ConfirmationType = (MagoWrapper.ConfirmationTypes)ViewState["ConfirmationType"], ConfirmationParameters = (NameValueCollection)ViewState["ConfirmationParameters"] });
    }
}
