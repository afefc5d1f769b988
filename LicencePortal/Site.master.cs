using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml;

/// <summary>
/// The answer to the master's confirmation dialog: the type it was shown with and its parameters.
/// </summary>
public class ConfirmationEventArgs : EventArgs
{
    public MagoWrapper.ConfirmationTypes ConfirmationType;
    public NameValueCollection ConfirmationParameters;
}

/// <summary>
/// The company chosen in the master's company search.
/// </summary>
public class SelectCompanyEventArgs : EventArgs
{
    public MagoWrapper.CompanyTypes CompanyType;
    public string Code;
}

/// <summary>
/// The portal's master page: the menu, the ScriptManager, the confirmation dialog and the company search that the pages open,
/// and what the pages share through the session: the lookups, the licences list with its filters, the current licence.
/// </summary>
public class SiteMaster : System.Web.UI.MasterPage
{
    protected Menu mnSite;
    protected Panel pnConfirmation;
    protected Label lbConfirmationTitle;
    protected Label lbConfirmationMessage;
    protected Button btConfirmationYES;
    protected Button btConfirmationNO;
    protected Panel pnSearchCompany;
    protected XmlDataSource xdsCompanies;
    protected GridView gvCompanies;

    public event EventHandler<ConfirmationEventArgs> ConfirmationYES;
    public event EventHandler<ConfirmationEventArgs> ConfirmationNO;
    public event EventHandler<SelectCompanyEventArgs> SearchCompanySelected;

    /// <summary>The page sizes of the grids, from the appSettings.</summary>
    public int LicencesGridSize { get { return int.Parse(ConfigurationManager.AppSettings["LicencesGridSize"]); } }
    public int PendingGridSize { get { return int.Parse(ConfigurationManager.AppSettings["PendingGridSize"]); } }
    public int UsersGridSize { get { return int.Parse(ConfigurationManager.AppSettings["UsersGridSize"]); } }

    /// <summary>The current licence: its row within its page of the list (-1 for none), the page, its code and sub-licence.</summary>
    public int LicenceSelected { get { return Session["LicenceSelected"] != null ? (int)Session["LicenceSelected"] : -1; } }
    public int LicencePage { get { return Session["LicencePage"] != null ? (int)Session["LicencePage"] : 0; } }
    public string Licence { get { return (string)Session["Licence"]; } }
    public string SubLicence { get { return (string)Session["SubLicence"]; } }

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

    /// <summary>
    /// The lookups of the licence filters, each from its report (rows with the value field and a description), kept in
    /// App_Data as a cache that Users' "clear cache" deletes; into Session["xmlISO"], ["xmlCategories"] and so on.
    /// </summary>
    public void LoadISO() { LoadLookup("ISO", "webISO"); }
    public void LoadCategories() { LoadLookup("Categories", "webCategories"); }
    public void LoadProducts() { LoadLookup("Products", "webProducts"); }
    public void LoadReleases() { LoadLookup("Releases", "webReleases"); }
    public void LoadDatabases() { LoadLookup("Databases", "webDatabases"); }

    private void LoadLookup(string Name, string Report)
    {
        string cache = Server.MapPath("~") + @"\App_Data\" + Name + ".xml";
        XmlDocument xml;
        if (System.IO.File.Exists(cache))
        {
            xml = new XmlDocument();
            xml.Load(cache);
        }
        else
        {
            int loginManagerResult, taskBuilderPort;
            xml = MagoWrapper.GetData(Session, Server, Report, null, out loginManagerResult, out taskBuilderPort, cache);
            if (SetMagoNetError(loginManagerResult, taskBuilderPort))
                return;
        }
        Session["xml" + Name] = Rows(xml);
    }

    /// <summary>A report's rows as the grids and lists bind them: one Row element each, with its fields as attributes.</summary>
    private static XmlDocument Rows(XmlDocument Report)
    {
        XmlDocument rows = new XmlDocument();
        rows.AppendChild(rows.CreateElement("Rows"));
        foreach (XmlElement row in Report.GetElementsByTagName("Row", Report.DocumentElement.NamespaceURI))
        {
            XmlElement copy = rows.CreateElement("Row");
            foreach (XmlElement field in row.ChildNodes.OfType<XmlElement>())
                copy.SetAttribute(field.LocalName, field.InnerText);
            rows.DocumentElement.AppendChild(copy);
        }
        return rows;
    }

    /// <summary>
    /// Keeps every filter in its Session["xmlLicences_Flt…"] key and lists the licences of report webLicences that they
    /// select, into Session["xmlLicences"]. Null when no filter is set beyond the ISO and partner that the user's role fixes.
    /// </summary>
    public XmlDocument LoadLicences(DateTime Date, bool BetaAndDiscFilter, bool HideOrdersInfo, bool NationalLanguage, string Licence, bool NewFilter,
                                    string Name, string ISO, string Partner, string Category, string Customer, string SubCustomer, string Disabled,
                                    string Demo, string Embedded, string Hosting, string SaaS, string Rental, string Product, string Release,
                                    string Database, string ItemCode, string CodeB)
    {
        string[] filters = { Licence, Name, ISO, Partner, Category, Customer, SubCustomer, Disabled, Demo, Embedded, Hosting, SaaS, Rental, Product, Release, Database, ItemCode, CodeB };
        string[] keys = { "Licence", "Name", "ISO", "Partner", "Category", "Customer", "SubCustomer", "Disabled", "Demo", "Embedded", "Hosting", "SaaS", "Rental", "Product", "Release", "Database", "ItemCode", "CodeB" };
        for (int i = 0; i < keys.Length; i++)
            Session["xmlLicences_Flt" + keys[i]] = filters[i];
        Session.Remove("xmlLicences");

        string rolePartner, roleISO;
        MagoWrapper.GetRole(Session, Server, out rolePartner, out roleISO);
        if (new[] { Licence, Name, Category, Customer, SubCustomer, Product, Release, Database, ItemCode, CodeB }.All(string.IsNullOrWhiteSpace) &&
            (string.IsNullOrWhiteSpace(ISO) || ISO == roleISO) && (string.IsNullOrWhiteSpace(Partner) || Partner == rolePartner))
            return null;

        int loginManagerResult, taskBuilderPort;
        XmlDocument report = MagoWrapper.GetData(Session, Server, "webLicences", LicencesParameters(Date, Licence, Name, ISO, Partner, Category, Customer, SubCustomer, Disabled, Demo, Embedded, Hosting, SaaS, Rental, Product, Release, Database, ItemCode, CodeB),
                                                 out loginManagerResult, out taskBuilderPort);
        if (SetMagoNetError(loginManagerResult, taskBuilderPort))
            return null;
        XmlDocument licences = Rows(report);
        Session["xmlLicences"] = licences;
        return licences;
    }

    /// <summary>The PDF of report webLicences with the given filters.</summary>
    public byte[] GetLicencesPDF(DateTime Date, string Licence, bool NewFilter, string Name, string ISO, string Partner, string Category, string Customer,
                                 string SubCustomer, string Disabled, string Demo, string Embedded, string Hosting, string SaaS, string Rental,
                                 string Product, string Release, string Database, string ItemCode, string CodeB)
    {
        int loginManagerResult, taskBuilderPort;
        byte[] pdf = MagoWrapper.GetPDF(Session, Server, "webLicences", LicencesParameters(Date, Licence, Name, ISO, Partner, Category, Customer, SubCustomer, Disabled, Demo, Embedded, Hosting, SaaS, Rental, Product, Release, Database, ItemCode, CodeB),
                                        out loginManagerResult, out taskBuilderPort);
        return SetMagoNetError(loginManagerResult, taskBuilderPort) ? null : pdf;
    }

    /// <summary>
    /// The parameters of report webLicences: Ask and the licence field that each filter selects; the check filters
    /// (Checked, Unchecked) as True and False.
    /// </summary>
    private static NameValueCollection LicencesParameters(DateTime Date, string Licence, string Name, string ISO, string Partner, string Category, string Customer,
                                                          string SubCustomer, string Disabled, string Demo, string Embedded, string Hosting, string SaaS, string Rental,
                                                          string Product, string Release, string Database, string ItemCode, string CodeB)
    {
        Func<string, string> check = value => value == "Checked" ? "True" : value == "Unchecked" ? "False" : "";
        return new NameValueCollection
        {
            { "AskDate", Date.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) },
            { "AskCode", Licence }, { "AskName", Name }, { "AskISO", ISO }, { "AskPartner", Partner }, { "AskCategory", Category },
            { "AskCustomer", Customer }, { "AskSubCustomer", SubCustomer }, { "AskDisabled", check(Disabled) }, { "AskDemo", check(Demo) },
            { "AskEmb", check(Embedded) }, { "AskHost", check(Hosting) }, { "AskSaaS", check(SaaS) }, { "AskRent", check(Rental) },
            { "AskProduct", Product }, { "AskRel", Release }, { "AskDatabase", Database }, { "AskItemCode", ItemCode }, { "AskCodeB", CodeB }
        };
    }

    /// <summary>The last list of licences as an Excel workbook (SpreadsheetML): a header row with the fields, then one row for each licence.</summary>
    public XmlDocument LoadExcelLicences()
    {
        XmlDocument licences = (XmlDocument)Session["xmlLicences"];
        if (licences == null)
            return null;
        const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
        XmlDocument excel = new XmlDocument();
        excel.AppendChild(excel.CreateXmlDeclaration("1.0", "utf-16", null));
        excel.AppendChild(excel.CreateProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""));
        XmlElement worksheet = (XmlElement)excel.AppendChild(excel.CreateElement("Workbook", ss)).AppendChild(excel.CreateElement("Worksheet", ss));
        worksheet.SetAttribute("Name", ss, "Licences");
        XmlElement table = (XmlElement)worksheet.AppendChild(excel.CreateElement("Table", ss));
        XmlNodeList rows = licences.DocumentElement.ChildNodes;
        Action<Func<XmlAttribute, string>> addRow = text =>
        {
            XmlElement row = (XmlElement)table.AppendChild(excel.CreateElement("Row", ss));
            foreach (XmlAttribute field in rows[0].Attributes)
            {
                XmlElement data = (XmlElement)row.AppendChild(excel.CreateElement("Cell", ss)).AppendChild(excel.CreateElement("Data", ss));
                data.SetAttribute("Type", ss, "String");
                data.InnerText = text(field);
            }
        };
        if (rows.Count > 0)
        {
            addRow(field => field.Name);
            foreach (XmlElement licence in rows)
                addRow(field => licence.GetAttribute(field.Name));
        }
        return excel;
    }

    /// <summary>
    /// Clears the current licence and its page. Reload and LastFilters: no caller asks to reload the list here, the pages do.
    /// </summary>
    public void ResetCurrentLicence(bool Reload, bool LastFilters)
    {
        Session.Remove("LicencePage");
        Session.Remove("LicenceSelected");
        Session.Remove("Licence");
        Session.Remove("SubLicence");
    }

    /// <summary>
    /// Makes the licence in row RowInPage (-1 for none) of page PageIndex of the last list the current one.
    /// Reload and LastFilters: no caller asks to reload the list here, the pages do.
    /// </summary>
    public void SetCurrentLicence(int PageIndex, int RowInPage, bool Reload, bool LastFilters)
    {
        ResetCurrentLicence(Reload, LastFilters);
        Session["LicencePage"] = PageIndex;
        Session["LicenceSelected"] = RowInPage;
        XmlDocument licences = (XmlDocument)Session["xmlLicences"];
        int row = PageIndex * LicencesGridSize + RowInPage;
        if (RowInPage >= 0 && licences != null && row < licences.DocumentElement.ChildNodes.Count)
        {
            XmlElement licence = (XmlElement)licences.DocumentElement.ChildNodes[row];
            Session["Licence"] = licence.GetAttribute("Code");
            Session["SubLicence"] = licence.GetAttribute("Sub");
        }
    }

    /// <summary>Makes the given licence and sub-licence the current one, outside of the list.</summary>
    public void SetCurrentLicence(string Licence, string SubLicence, bool Reload, bool LastFilters)
    {
        ResetCurrentLicence(Reload, LastFilters);
        Session["Licence"] = Licence;
        Session["SubLicence"] = SubLicence;
    }

    /// <summary>The notes of the licence, its sub-licences and their orders (report webLicenceNotes) into Session["xmlLicenceNotes"].</summary>
    public void LoadLicenceNotes(string Licence)
    {
        int loginManagerResult, taskBuilderPort;
        XmlDocument notes = MagoWrapper.GetData(Session, Server, "webLicenceNotes", new NameValueCollection { { "AskCode", Licence } }, out loginManagerResult, out taskBuilderPort);
        if (!SetMagoNetError(loginManagerResult, taskBuilderPort))
            Session["xmlLicenceNotes"] = notes;
    }

    /// <summary>Opens a pending order again for the licence editor: the order loses its ConfirmedOrder flag.</summary>
    public void ReOpenOrder(string OrderFilePath)
    {
        XmlDocument order = new XmlDocument();
        order.LoadXml(System.IO.File.ReadAllText(OrderFilePath));
        XmlElement row = (XmlElement)order.DocumentElement.ChildNodes[0];
        if (row.HasAttribute("ConfirmedOrder"))
        {
            row.RemoveAttribute("ConfirmedOrder");
            order.Save(OrderFilePath);
        }
        Session["LicenceEditMode"] = MagoWrapper.LicenceEditModes.ReopenOrder;
    }

    /// <summary>Keeps the edit mode and the defaults that the licence editor (Licence.aspx) starts with.</summary>
    public void SetLicenceEditMode(MagoWrapper.LicenceEditModes Mode, bool DefaultISO, bool DefaultPartner, bool DefaultPartnerRef, bool DefaultCustomer, bool DefaultNationalLang, bool DefaultLicenceRef)
    {
        Session["LicenceEditMode"] = Mode;
        Session["LicenceEditDefaults"] = new bool[] { DefaultISO, DefaultPartner, DefaultPartnerRef, DefaultCustomer, DefaultNationalLang, DefaultLicenceRef };
    }

    /// <summary>
    /// Opens the company search: the companies of the type (report webCompanies; partners have CustSuppType 3211264, customers
    /// 3211265) whose code starts with Code. Choosing one raises SearchCompanySelected.
    /// </summary>
    public void SearchCompany(MagoWrapper.CompanyTypes CompanyType, string Code)
    {
        int loginManagerResult, taskBuilderPort;
        XmlDocument report = MagoWrapper.GetData(Session, Server, "webCompanies", new NameValueCollection { { "AskCustSuppType", CompanyType == MagoWrapper.CompanyTypes.Partner ? "3211264" : "3211265" } },
                                                 out loginManagerResult, out taskBuilderPort);
        if (SetMagoNetError(loginManagerResult, taskBuilderPort))
            return;
        XmlDocument companies = Rows(report);
        foreach (XmlElement company in companies.DocumentElement.ChildNodes.OfType<XmlElement>().ToList())
            if (!company.GetAttribute("CustSupp").StartsWith(Code ?? "", StringComparison.OrdinalIgnoreCase))
                companies.DocumentElement.RemoveChild(company);
        ViewState["SearchCompanyType"] = CompanyType;
        xdsCompanies.Data = companies.InnerXml;
        gvCompanies.DataBind();
        pnSearchCompany.Visible = true;
    }

    protected void gvCompanies_SelectedIndexChanged(object sender, EventArgs e)
    {
        pnSearchCompany.Visible = false;
        if (SearchCompanySelected != null)
            SearchCompanySelected(this, new SelectCompanyEventArgs { CompanyType = (MagoWrapper.CompanyTypes)ViewState["SearchCompanyType"], Code = (string)gvCompanies.SelectedDataKey.Value });
    }

    protected void btSearchCompanyCancel_Click(object sender, EventArgs e)
    {
        pnSearchCompany.Visible = false;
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
