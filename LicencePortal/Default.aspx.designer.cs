public partial class _Default
{
    protected System.Web.UI.WebControls.XmlDataSource xdsLicences;
    protected System.Web.UI.WebControls.XmlDataSource xdsISO;
    protected System.Web.UI.WebControls.XmlDataSource xdsCategories;
    protected System.Web.UI.WebControls.XmlDataSource xdsProducts;
    protected System.Web.UI.WebControls.XmlDataSource xdsReleases;
    protected System.Web.UI.WebControls.XmlDataSource xdsDatabases;
    protected System.Web.UI.WebControls.TextBox tbFltLicence;
    protected System.Web.UI.WebControls.TextBox tbFltName;
    protected System.Web.UI.WebControls.DropDownList ddFltISO;
    protected System.Web.UI.WebControls.TextBox tbFltPartner;
    protected System.Web.UI.WebControls.DropDownList ddFltCategory;
    protected System.Web.UI.WebControls.TextBox tbFltCustomer;
    protected System.Web.UI.WebControls.TextBox tbFltSubCustomer;
    protected System.Web.UI.HtmlControls.HtmlTableCell thDisabled;
    protected System.Web.UI.HtmlControls.HtmlTableCell tcDisabled;
    protected System.Web.UI.WebControls.DropDownList ddFltDisabled;
    protected System.Web.UI.WebControls.DropDownList ddFltDemo;
    protected System.Web.UI.WebControls.DropDownList ddFltEmbedded;
    protected System.Web.UI.WebControls.DropDownList ddFltHosting;
    protected System.Web.UI.WebControls.DropDownList ddFltSaaS;
    protected System.Web.UI.WebControls.DropDownList ddFltRental;
    protected System.Web.UI.WebControls.DropDownList ddFltProduct;
    protected System.Web.UI.WebControls.DropDownList ddFltRelease;
    protected System.Web.UI.WebControls.DropDownList ddFltDatabase;
    protected System.Web.UI.WebControls.TextBox tbFltItemCode;
    protected System.Web.UI.WebControls.TextBox tbFltCodeB;
    protected System.Web.UI.WebControls.Button btFltShowPDF;
    protected System.Web.UI.WebControls.Button btFltShowXLS;
    protected System.Web.UI.WebControls.Label lbNoFilters;
    protected System.Web.UI.WebControls.Label lbNoFiltersPartner;
    protected System.Web.UI.WebControls.Panel pnLicences;
    protected System.Web.UI.WebControls.GridView gvLicences;
    public new SiteMaster Master { get { return (SiteMaster)base.Master; } }
}
