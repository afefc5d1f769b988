/*
 * Shows a filtered, paged grid of licences and lets the user search, clear the filters, export the
 * list as PDF or spreadsheet, create a licence or open one. Page_Init runs on every request: it
 * sets up the menu, clears the old PDF, reopens the spreadsheet download if one is waiting in
 * session, and shows or enables controls by the user's role. Page_Load fills the dropdowns and
 * rebuilds the grid only on the first GET. It gets the dropdown data from XML that the Master
 * keeps in session, and takes the filter values from session keys. Most button handlers call the
 * Master and then redirect back here. The list the user sees is whatever the next Page_Load
 * rebuilds from session state.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Xml;


public partial class _Default : System.Web.UI.Page
{
    /// <summary>
    /// Runs before Page_Load on every request, postbacks included, so the role-based visibility
    /// below is applied even when the grid is not rebound.
    /// </summary>
    protected void Page_Init(object sender, EventArgs e)
    {
        // Set Menu Selection
        Master.SelectedMenu("Default");

        // Each request to this page drops any stored PDF. A PDF built by btFltShowPDF_Click
        // therefore stays available only until this page is requested again, while the popup it
        // opens loads PDF.aspx in a separate request.
        Session.Remove("LicencesPDF");

        // btFltShowXLS_Click stores the spreadsheet text under this key and then redirects. The
        // download popup is opened here on the following GET, not in the click's own response.
        string writeXLSname = (string)Session["LicencesXLS"];
        if (!String.IsNullOrWhiteSpace(writeXLSname))
        {
          // The same script key is used by btFltShowPDF_Click, so the page registers at most one
          // popup per response.
          string scriptName = "PopupScript";
          string script   = "window.open('Download.aspx?XLS=Licences', '_blank', 'resizable=yes,scrollbars=yes,toolbar=yes,menubar=yes,location=no')";
          // The last argument true makes ASP.NET wrap the text in script tags itself.
          ClientScript.RegisterStartupScript(this.GetType(), scriptName, script, true);
        }

        // Set the grid page size
        gvLicences.PageSize = Master.LicencesGridSize;

        // Get Current User Role
        string role = MagoWrapper.GetRole(Session, Server);
        // With an empty role these controls keep whatever state the markup gives them.
        if (!String.IsNullOrWhiteSpace(role))
        {
            // Only admins see the Disabled filter and change the ISO; admins and distributors change the Partner
            thDisabled.Visible        = MagoWrapper.IsAdmin(role);    // means it's an admin
            // The header and cell of the Disabled filter are hidden together so the filter row
            // stays aligned.
            tcDisabled.Visible        = MagoWrapper.IsAdmin(role);    // means it's an admin

            ddFltISO.Enabled          = MagoWrapper.IsAdmin(role);
            // Distributors can type a partner filter but keep the ISO dropdown disabled. Plain
            // partners get neither.
            tbFltPartner.Enabled      = MagoWrapper.IsAdmin(role) || MagoWrapper.IsDistributor(role);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Validate if the current user have a valid role
        string role = MagoWrapper.GetRole(Session, Server);
        // A user without a role gets an unbound page: no dropdown data, no restored filters and no
        // grid.
        if (!String.IsNullOrWhiteSpace(role))
        {
          // On postbacks the controls keep their values from view state. Rebinding here would
          // overwrite what the user just typed before the click handler reads it.
          if (!IsPostBack)
          {
            // The Master is asked to load the ISO list first. The code then checks for "xmlISO" in
            // session, because the dropdown's data comes from that key and not from the method's
            // return.
            Master.LoadISO();
            if (Session["xmlISO"] != null)
            {
              // The XmlDataSource takes the XML as a string, so the document is passed through
              // InnerXml.
              xdsISO.Data = ((XmlDocument)Session["xmlISO"]).InnerXml;
              xdsISO.DataBind();
            }
            ddFltISO.DataBind();
            // The blank item is inserted after binding so it sits at index 0 above the bound
            // entries. Its empty value means "no filter", and btFltClear_Click selects it by
            // setting SelectedValue to "".
            ddFltISO.Items.Insert(0, new ListItem("", ""));

            // Categories, products, releases and databases follow the same steps as ISO: load
            // through the Master, bind from the session XML if present, then add a blank first
            // item.
            Master.LoadCategories();
            if (Session["xmlCategories"] != null)
            {
              xdsCategories.Data = ((XmlDocument)Session["xmlCategories"]).InnerXml;
              xdsCategories.DataBind();
            }
            ddFltCategory.DataBind();
            ddFltCategory.Items.Insert(0, new ListItem("", ""));

            Master.LoadProducts();
            if (Session["xmlProducts"] != null)
            {
              xdsProducts.Data = ((XmlDocument)Session["xmlProducts"]).InnerXml;
              xdsProducts.DataBind();
            }
            ddFltProduct.DataBind();
            ddFltProduct.Items.Insert(0, new ListItem("", ""));

            Master.LoadReleases();
            if (Session["xmlReleases"] != null)
            {
              xdsReleases.Data = ((XmlDocument)Session["xmlReleases"]).InnerXml;
              xdsReleases.DataBind();
            }
            ddFltRelease.DataBind();
            ddFltRelease.Items.Insert(0, new ListItem("", ""));

            Master.LoadDatabases();
            if (Session["xmlDatabases"] != null)
            {
              xdsDatabases.Data = ((XmlDocument)Session["xmlDatabases"]).InnerXml;
              xdsDatabases.DataBind();
            }
            ddFltDatabase.DataBind();
            ddFltDatabase.Items.Insert(0, new ListItem("", ""));

            // Load the filters with the last saved values
            if (Session["xmlLicences_FltLicence"]       != null) {tbFltLicence.Text = (string)Session["xmlLicences_FltLicence"];}
            // Each filter is restored only when its session key exists, so on a first visit the
            // controls keep their markup defaults.
            if (Session["xmlLicences_FltName"]          != null) {tbFltName.Text = (string)Session["xmlLicences_FltName"];}

            // An ISO held in the session for the user takes precedence over the last saved filter.
            // For example, with Session["ISO"] set, the saved xmlLicences_FltISO value is never
            // applied.
            string strISO = (string)Session["ISO"];
            if (!String.IsNullOrEmpty(strISO))
              ddFltISO.SelectedValue = strISO;
            else if (Session["xmlLicences_FltISO"] != null)
              ddFltISO.SelectedValue = (string)Session["xmlLicences_FltISO"];

            // The partner filter follows the same rule: a non-empty session "Partner" wins over
            // the saved filter text.
            string strPartner = (string)Session["Partner"];
            if (!String.IsNullOrEmpty(strPartner))
              tbFltPartner.Text = strPartner;
            else if (Session["xmlLicences_FltPartner"] != null)
              tbFltPartner.Text = (string)Session["xmlLicences_FltPartner"];

            if (Session["xmlLicences_FltCategory"]      != null) {ddFltCategory.SelectedValue = (string)Session["xmlLicences_FltCategory"];}
            if (Session["xmlLicences_FltCustomer"]      != null) {tbFltCustomer.Text = (string)Session["xmlLicences_FltCustomer"];}
            if (Session["xmlLicences_FltSubCustomer"]   != null) {tbFltSubCustomer.Text = (string)Session["xmlLicences_FltSubCustomer"];}

            // Non-admins are always forced to "Unchecked" and their saved Disabled value is
            // ignored. Page_Init hides this control from them, so they cannot change it either.
            if (!MagoWrapper.IsAdmin(role))
              ddFltDisabled.SelectedValue = "Unchecked";
            else if (Session["xmlLicences_FltDisabled"] != null) {ddFltDisabled.SelectedValue = (string)Session["xmlLicences_FltDisabled"];}

            if (Session["xmlLicences_FltDemo"]        != null) {ddFltDemo.SelectedValue = (string)Session["xmlLicences_FltDemo"];}
            if (Session["xmlLicences_FltEmbedded"]    != null) {ddFltEmbedded.SelectedValue = (string)Session["xmlLicences_FltEmbedded"];}
            if (Session["xmlLicences_FltHosting"]     != null) {ddFltHosting.SelectedValue = (string)Session["xmlLicences_FltHosting"];}
            if (Session["xmlLicences_FltSaaS"]        != null) {ddFltSaaS.SelectedValue = (string)Session["xmlLicences_FltSaaS"];}
            if (Session["xmlLicences_FltRental"]      != null) {ddFltRental.SelectedValue = (string)Session["xmlLicences_FltRental"];}

            // Product, release and database are restored after their dropdowns were bound above.
            // Setting SelectedValue before binding would find no matching item.
            if (Session["xmlLicences_FltProduct"]     != null) {ddFltProduct.SelectedValue = (string)Session["xmlLicences_FltProduct"];}
            if (Session["xmlLicences_FltRelease"]     != null) {ddFltRelease.SelectedValue = (string)Session["xmlLicences_FltRelease"];}
            if (Session["xmlLicences_FltDatabase"]    != null) {ddFltDatabase.SelectedValue = (string)Session["xmlLicences_FltDatabase"];}
            if (Session["xmlLicences_FltItemCode"]    != null) {tbFltItemCode.Text = (string)Session["xmlLicences_FltItemCode"];}
            if (Session["xmlLicences_FltCodeB"]       != null) {tbFltCodeB.Text = (string)Session["xmlLicences_FltCodeB"];}

          // Filter the licences
          XmlDocument xmlLicences = Master.LoadLicences(DateTime.Today,
                                                        false, // BetaAndDiscFilter_Flag
                                                        false, // HideOrdersInfo_Flag,
                                                        false, // NationalLanguage_Flag,
                                                        tbFltLicence.Text,
                                                        false, // New_FilterFlag,
                                                        tbFltName.Text,
                                                        ddFltISO.SelectedValue,
                                                        tbFltPartner.Text,
                                                        ddFltCategory.SelectedValue,
                                                        tbFltCustomer.Text,
                                                        tbFltSubCustomer.Text,
                                                        ddFltDisabled.SelectedValue,
                                                        ddFltDemo.SelectedValue,
                                                        ddFltEmbedded.SelectedValue,
                                                        ddFltHosting.SelectedValue,
                                                        ddFltSaaS.SelectedValue,
                                                        ddFltRental.SelectedValue,
                                                        ddFltProduct.SelectedValue,
                                                        ddFltRelease.SelectedValue,
                                                        ddFltDatabase.SelectedValue,
                                                        tbFltItemCode.Text,
                                                        tbFltCodeB.Text);
            // A null result leaves the grid unbound. The panel is hidden and one of two "no
            // filters" labels is shown, picked by whether the role is a partner.
            if (xmlLicences != null)
            {
              // Show the list
              xdsLicences.Data  = xmlLicences.InnerXml;
              // The grid is bound from xdsLicences, which was just given the licence XML.
              gvLicences.DataBind();

              // Set the current record and/or page
              gvLicences.SelectedIndex = Master.LicenceSelected;
              // The selected row and page come from the Master, so a selection made through
              // SetCurrentLicence before a redirect reappears here.
              gvLicences.PageIndex     = Master.LicencePage;

              // PDF export is enabled only when the bound grid has at least one row.
              btFltShowPDF.Enabled   = (gvLicences.Rows.Count > 0);
              // The spreadsheet export also needs a product chosen: an empty ddFltProduct value
              // leaves it disabled even when rows exist.
              btFltShowXLS.Enabled   = (gvLicences.Rows.Count > 0) && (ddFltProduct.SelectedValue != "");
            }
            else
            {
            	// Hiding the panel hides the grid and its controls together.
            	pnLicences.Visible       = false;
              if (MagoWrapper.IsPartner(role))
                lbNoFiltersPartner.Visible   = true;
              else
                lbNoFilters.Visible       = true;

              // Disable all buttons
              btFltShowPDF.Enabled   = false;
              // Both exports stay disabled so no export runs without a licence list.
              btFltShowXLS.Enabled   = false;
            }
          }
        }
    }

    /// <summary>
    /// Sets every filter to its empty value, runs the licence query with them, then resets the
    /// current licence before redirecting.
    /// </summary>
    protected void btFltClear_Click(object sender, EventArgs e)
    {
      // Clear all filters
      tbFltLicence.Text         = "";
      tbFltName.Text            = "";
      // Setting SelectedValue to "" relies on the blank item inserted in Page_Load, since a value
      // missing from the list raises an exception.
      ddFltISO.SelectedValue    = "";
      tbFltPartner.Text         = "";
      ddFltCategory.SelectedValue   = "";
      tbFltCustomer.Text        = "";
      tbFltSubCustomer.Text     = "";
      ddFltDisabled.SelectedValue   = "";
      ddFltDemo.SelectedValue       = "";
      ddFltEmbedded.SelectedValue   = "";
      ddFltHosting.SelectedValue    = "";
      ddFltSaaS.SelectedValue       = "";
      ddFltRental.SelectedValue     = "";
      ddFltProduct.SelectedValue    = "";
      ddFltRelease.SelectedValue    = "";
      ddFltDatabase.SelectedValue   = "";
      tbFltItemCode.Text        = "";
      tbFltCodeB.Text           = "";

      // Filter the licences
      XmlDocument xmlLicences = Master.LoadLicences(DateTime.Today,
                                                    false, // BetaAndDiscFilter_Flag
                                                    false, // HideOrdersInfo_Flag,
                                                    false, // NationalLanguage_Flag,
                                                    tbFltLicence.Text,
                                                    false, // New_FilterFlag,
                                                    tbFltName.Text,
                                                    ddFltISO.SelectedValue,
                                                    tbFltPartner.Text,
                                                    ddFltCategory.SelectedValue,
                                                    tbFltCustomer.Text,
                                                    tbFltSubCustomer.Text,
                                                    ddFltDisabled.SelectedValue,
                                                    ddFltDemo.SelectedValue,
                                                    ddFltEmbedded.SelectedValue,
                                                    ddFltHosting.SelectedValue,
                                                    ddFltSaaS.SelectedValue,
                                                    ddFltRental.SelectedValue,
                                                    ddFltProduct.SelectedValue,
                                                    ddFltRelease.SelectedValue,
                                                    ddFltDatabase.SelectedValue,
                                                    tbFltItemCode.Text,
                                                    tbFltCodeB.Text);

      // Reset the current record
      Master.ResetCurrentLicence(false,     // pReload
                                 false);    // pLastFilters

      // Redirect to the current page with a GET to avoid reposting
      Response.Redirect("~/Default.aspx", true);
    }

    /// <summary>
    /// Uses the values typed on this postback, which view state kept because Page_Load did not
    /// rebind them. The same flag arguments as Page_Load are passed, so the search and the first
    /// load query alike.
    /// </summary>
    protected void btFltSearch_Click(object sender, EventArgs e)
    {
      // Filter the licences
      XmlDocument xmlLicences = Master.LoadLicences(DateTime.Today,
                                                    false, // BetaAndDiscFilter_Flag
                                                    false, // HideOrdersInfo_Flag,
                                                    false, // NationalLanguage_Flag,
                                                    tbFltLicence.Text,
                                                    false, // New_FilterFlag,
                                                    tbFltName.Text,
                                                    ddFltISO.SelectedValue,
                                                    tbFltPartner.Text,
                                                    ddFltCategory.SelectedValue,
                                                    tbFltCustomer.Text,
                                                    tbFltSubCustomer.Text,
                                                    ddFltDisabled.SelectedValue,
                                                    ddFltDemo.SelectedValue,
                                                    ddFltEmbedded.SelectedValue,
                                                    ddFltHosting.SelectedValue,
                                                    ddFltSaaS.SelectedValue,
                                                    ddFltRental.SelectedValue,
                                                    ddFltProduct.SelectedValue,
                                                    ddFltRelease.SelectedValue,
                                                    ddFltDatabase.SelectedValue,
                                                    tbFltItemCode.Text,
                                                    tbFltCodeB.Text);

      // Reset the current record
      Master.ResetCurrentLicence(false,     // pReload
                                 false);    // pLastFilters

      // Redirect to the current page with a GET to avoid reposting
      Response.Redirect("~/Default.aspx", true);
    }

    /// <summary>
    /// Builds the PDF from the same filter values as the grid, minus the three leading flags.
    /// Unlike the other buttons it does not redirect, so its popup script goes out in this
    /// postback's response.
    /// </summary>
    protected void btFltShowPDF_Click(object sender, EventArgs e)
    {
      // First, init the PDF
      Session.Remove("LicencesPDF");

      // The PDF bytes come back from the Master in memory, and PDF.aspx is expected to read them
      // from Session["LicencesPDF"].
      byte[] pdfArray = Master.GetLicencesPDF(DateTime.Today,
                                              tbFltLicence.Text,
                                              false, // New_FilterFlag,
                                              tbFltName.Text,
                                              ddFltISO.SelectedValue,
                                              tbFltPartner.Text,
                                              ddFltCategory.SelectedValue,
                                              tbFltCustomer.Text,
                                              tbFltSubCustomer.Text,
                                              ddFltDisabled.SelectedValue,
                                              ddFltDemo.SelectedValue,
                                              ddFltEmbedded.SelectedValue,
                                              ddFltHosting.SelectedValue,
                                              ddFltSaaS.SelectedValue,
                                              ddFltRental.SelectedValue,
                                              ddFltProduct.SelectedValue,
                                              ddFltRelease.SelectedValue,
                                              ddFltDatabase.SelectedValue,
                                              tbFltItemCode.Text,
                                              tbFltCodeB.Text);

      // A null result is stored too, which leaves the key holding null instead of a previous PDF.
      Session["LicencesPDF"] = pdfArray;
      // The popup opens only when bytes were produced. With null the page simply reloads with no
      // window.
      if (pdfArray != null)
        ClientScript.RegisterStartupScript(this.GetType(), "PopupScript", "window.open('PDF.aspx', '_blank', 'resizable=yes,scrollbars=yes,toolbar=yes,menubar=yes,location=no')", true);
    }

    /// <summary>
    /// Removes the old spreadsheet text first, so a failed load leaves no stale file for Page_Init
    /// to offer after the redirect.
    /// </summary>
    protected void btFltShowXLS_Click(object sender, EventArgs e)
    {
      // First, init the XLS
      Session.Remove("LicencesXLS");

      // LoadExcelLicences takes no filter arguments, so what it exports depends only on state the
      // Master holds.
      XmlDocument xmlDocument = Master.LoadExcelLicences();
      if (xmlDocument != null)
      {
        // The text of an XmlDocument can carry a utf-16 declaration because .NET strings are
        // UTF-16. This swap makes the text declare utf-8 instead, and it matches only that exact
        // lowercase attribute.
        string xmlText = xmlDocument.OuterXml.Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
        // The string is stored, not the XmlDocument, and Page_Init only checks that it is not
        // blank.
        Session["LicencesXLS"] = xmlText;
      }

      // Redirect to the current page with a GET to avoid reposting
      Response.Redirect("~/Default.aspx", true);
    }

    /// <summary>
    /// Puts the Master into new-licence mode with the default ISO and partner on and the other
    /// defaults off, then sends the user to the licence editor.
    /// </summary>
    protected void btNewLicence_Click(object sender, EventArgs e)
    {
      // Licence Create
      Master.SetLicenceEditMode(MagoWrapper.LicenceEditModes.NewLicence,
                                 true,         // DefaultISO
                                 true,         // DefaultPartner
                                 false,        // DefaultPartnerRef
                                 false,        // DefaultCustomer
                                 false,        // DefaultNationalLang
                                 false);       // DefaultLicenceRef

      // Redirect to the current page with a GET to avoid reposting
      Response.Redirect("~/Licence.aspx", true);
    }

    /// <summary>
    /// Stores the new page in the Master with -1 as the row, the GridView value for "no selection".
    /// After the redirect, Page_Load applies Master.LicencePage and Master.LicenceSelected.
    /// </summary>
    protected void gvLicences_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
      // Update the Master
      Master.SetCurrentLicence(e.NewPageIndex,
                               -1,
                               false,     // Reload
                               false);    // LastFilters

      // Update the grid view
      gvLicences.SelectedIndex = Master.LicenceSelected;

      // Redirect to the current page with a GET to avoid reposting
      Response.Redirect("~/Default.aspx", true);
    }

    /// <summary>
    /// Both commands select a licence the same way and differ only in where they redirect. Any
    /// other command name is ignored.
    /// </summary>
    protected void gvLicences_RowCommand(object sender, GridViewCommandEventArgs e)
    {
      // ShowLicence
      if (e.CommandName == "ShowLicence" ||
          e.CommandName == "ShowOrders")
      {
        // The command argument is parsed as the row index within the current page. If it is not an
        // integer, nothing is stored and no redirect happens.
        int selectedRow = 0;
        if (Int32.TryParse(e.CommandArgument.ToString(), out selectedRow))
        {
          // Update the Master
          Master.SetCurrentLicence(gvLicences.PageIndex,
                                   selectedRow,
                                   false,   // Reload
                                   false);  // LastFilters

          // Redirect to the orders page with a GET to avoid reposting
          if (e.CommandName == "ShowOrders")
            Response.Redirect("~/Orders.aspx", true);
          else
            Response.Redirect("~/Licence.aspx", true);
        }
      }
    }
}
