/*
 * Lists queued licence, sub-licence and upgrade order XML files from a pending folder tree, and
 * lets users annotate, move, edit, delete or confirm them. Page_Load scans the folders with a file
 * name pattern that depends on the user's role. SetOrderInfo turns each file into a DataTable row,
 * and the resulting DataView is kept in Session for paging. Grid actions never act directly: each
 * opens a master-page confirmation dialog with a parameter collection, and Master_ConfirmationYES
 * later does the move, delete or confirmation and redirects back here. Approval state is the
 * folder depth: the root means both steps are confirmed, a distributor folder means only the
 * partner step, and a deeper partner folder means neither.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Collections;
using System.Globalization;

public partial class Pending : System.Web.UI.Page
{
	//---------------------------------------------------------------------------
	public new SiteMaster Master { get { return (SiteMaster)base.Master; } }
	//---------------------------------------------------------------------------
	protected void Page_PreInit(Object sender, EventArgs e)
	{
		// PreInit runs before the master page handles the postback. This means the menu selection,
		// the grid page size and the confirmation handlers are in place before any dialog answer
		// is raised.
		Master.SelectedMenu("Pending");

		// Override size setting from web.config
		gvPending.PageSize = Master.PendingGridSize;

		// Register my custom handler on the master confirmation events
		Master.ConfirmationYES += new EventHandler<ConfirmationEventArgs>(Master_ConfirmationYES);
		// The page object is new on every request, so both handlers must be attached again each
		// time, or a Yes/No answer would reach no code.
		Master.ConfirmationNO += new EventHandler<ConfirmationEventArgs>(Master_ConfirmationNO);
	}

	//---------------------------------------------------------------------------
	protected void Page_Load(Object sender, EventArgs e)
	{
		// DownloadAttachment is set by the DownloadFile note command just before a redirect. On
		// the reloaded page, the popup to Download.aspx opens only when that path still exists on
		// disk.
		if (!string.IsNullOrWhiteSpace(DownloadAttachment))
		{
			if (System.IO.File.Exists(DownloadAttachment))
			{
				string SafariScript = "window.open('Download.aspx', '_blank', 'resizable=yes,scrollbars=yes,toolbar=yes,menubar=yes,location=no')";
				// The startup script runs window.open after the page renders in the browser; the
				// key "PopupScript" keeps it registered once per response.
				ClientScript.RegisterStartupScript(this.GetType(), "PopupScript", SafariScript, true);
			}
		}

		// ConfirmOrder fills ConfirmedLicence and ConfirmedSubLicence from the service response
		// before it redirects here. They are shown once and then cleared below, so a later reload
		// does not repeat the message.
		if (!string.IsNullOrWhiteSpace(ConfirmedLicence))
		{
			Master.ShowConfirmation(
				MagoWrapper.ConfirmationTypes.None,
				null,
				GetLocalResourceObject("OrderConfirmed").ToString(),
				string.Format(GetLocalResourceObject("OrderConfirmedLicence").ToString(), ConfirmedLicence, ConfirmedSubLicence)
			);
		}
		ConfirmedLicence = string.Empty;
		ConfirmedSubLicence = string.Empty;

		string Partner = string.Empty;
		string ISO = string.Empty;
		// Besides the role, GetRole returns the user's partner code and ISO code, which narrow the
		// file search pattern below.
		string role = MagoWrapper.GetRole(Session, Server, out Partner, out ISO);

		// With no role, nothing is loaded and the grid stays unbound.
		if (string.IsNullOrWhiteSpace(role))
			return;

		// On postback, the grid comes back from ViewState (and, when paging, from the cached
		// Session view), so the folder rescan is skipped.
		if (IsPostBack)
			return;

		// These column names are the keys SetOrderInfo writes and gvPending_RowDataBound reads, so
		// a rename must be made in all three places.
		DataTable dt = new DataTable("Pending");
		dt.Columns.Add("Code", typeof(string));
		dt.Columns.Add("Sub", typeof(string));
		dt.Columns.Add("OrderType", typeof(string));
		dt.Columns.Add("SaleOrder", typeof(bool));
		dt.Columns.Add("Login", typeof(string));
		dt.Columns.Add("Name", typeof(string));
		dt.Columns.Add("Disabled", typeof(bool));
		dt.Columns.Add("Demo", typeof(bool));
		dt.Columns.Add("Emb", typeof(bool));
		dt.Columns.Add("Host", typeof(bool));
		dt.Columns.Add("SaaS", typeof(bool));
		dt.Columns.Add("Rent", typeof(bool));
		dt.Columns.Add("DateTime", typeof(DateTime));
		dt.Columns.Add("Partner", typeof(string));
		dt.Columns.Add("ConfirmedPartner", typeof(bool));
		dt.Columns.Add("Distributor", typeof(string));
		dt.Columns.Add("ConfirmedDistributor", typeof(bool));
		dt.Columns.Add("ConfirmedAdmin", typeof(bool));
		dt.Columns.Add("FilePath", typeof(string));

		// The root is normalised to a full path so that the StartsWith and Substring steps in
		// SetOrderInfo compare it like-for-like with the paths Directory.GetFiles returns.
		string RootFolderPath = System.IO.Path.GetFullPath(MagoWrapper.GetPendingPath(Session, Server, true));
		// File names carry the URL-encoded form of "§" around their partner and ISO parts. A
		// partner matches only its own partner and ISO. A distributor matches its ISO with any
		// partner. Every other role has wildcards in both places. Example: a distributor with ISO
		// "IT" gets "*", separator, "*", separator, "IT.xml".
		String Pattern =
			"*" + System.Web.HttpUtility.UrlEncode("§") +
			(MagoWrapper.IsPartner(role) ? System.Web.HttpUtility.UrlEncode(Partner) : "*") +
			System.Web.HttpUtility.UrlEncode("§") +
			(MagoWrapper.IsPartner(role) || MagoWrapper.IsDistributor(role) ? System.Web.HttpUtility.UrlEncode(ISO) : "*") +
			".xml";

		// AllDirectories is needed because an order's confirmation state is its folder depth, so
		// orders sit in the root, distributor folders and partner folders alike.
		String[] LicenceOrders = System.IO.Directory.GetFiles(RootFolderPath, Pattern, System.IO.SearchOption.AllDirectories);
		if (LicenceOrders.Length > 0)
		{
			for (int idx = 0; idx < LicenceOrders.Length; idx++)
			{
				// The order type comes from the prefix right after a directory separator. Files
				// that match the pattern but have none of the three prefixes are skipped.
				if (LicenceOrders[idx].Contains(System.IO.Path.DirectorySeparatorChar + "LicOrd"))
				{
					dt.Rows.Add(AddLicenceOrder(dt.NewRow(), LicenceOrders[idx], RootFolderPath));
				}
				else if (LicenceOrders[idx].Contains(System.IO.Path.DirectorySeparatorChar + "SubOrd"))
				{
					dt.Rows.Add(AddSubLicenceOrder(dt.NewRow(), LicenceOrders[idx], RootFolderPath));
				}
				else if (LicenceOrders[idx].Contains(System.IO.Path.DirectorySeparatorChar + "ItmOrd"))
				{
					dt.Rows.Add(AddItemsOrder(dt.NewRow(), LicenceOrders[idx], RootFolderPath));
				}
			}
		}

		DataView dv = new DataView(dt);
		// The view is cached before Sort is set, but it is the same object, so the cached view is
		// sorted too and paging keeps this order.
		Session["PendingRequest"] = dv;
		// Ascending by the date taken from each file name, so the oldest orders come first.
		dv.Sort = "DateTime";
		gvPending.DataSource = dv;
		gvPending.DataBind();
	}

	//---------------------------------------------------------------------------
	private bool SetOrderInfo(
		DataRow drPending,
		string FilePath,
		string RootPath,
		string OrderType,
		string FilePrefix,
		bool bSetSubLicence
	)
	{
		// Valore se ordine ancora non inviato
		drPending["FilePath"] = FilePath;
		// When FilePath is blank, only these two columns are set, the rest stay DBNull and the
		// method returns false.
		drPending["OrderType"] = OrderType;

		// Se ordine inviato, recupero anche l'URL dell'XML
		if (!string.IsNullOrWhiteSpace(FilePath))
		{
			// Every displayed column gets a default so rows without the matching XML attributes
			// still bind. Files outside RootPath keep these defaults and show as unconfirmed at
			// both levels.
			drPending["Login"] = string.Empty;
			drPending["Name"] = string.Empty;
			drPending["Disabled"] = false;
			drPending["Demo"] = false;
			drPending["Emb"] = false;
			drPending["Host"] = false;
			drPending["SaaS"] = false;
			drPending["Rent"] = false;
			drPending["Partner"] = string.Empty;
			drPending["Distributor"] = string.Empty;
			drPending["ConfirmedPartner"] = false;
			drPending["ConfirmedDistributor"] = false;
			drPending["ConfirmedAdmin"] = false;

			// Recupero percorso root e subfolder di partner e customer se proveniente da sync database
			if (FilePath.StartsWith(RootPath, StringComparison.InvariantCultureIgnoreCase))
			{
				// A file directly in the root counts as confirmed by both partner and distributor.
				// Deeper files get their state from the subfolders between the root and the file.
				if (string.Compare(System.IO.Path.GetDirectoryName(FilePath), RootPath, true) != 0)
				{
					// The +1 skips the separator after the root. Example: root C:\Pend and folder
					// C:\Pend\D1\P1 give "D1\P1", which splits into distributor D1 and partner P1.
					string SubfolderPath = System.IO.Path.GetDirectoryName(FilePath).Substring(RootPath.Length + 1);
					string[] SubfolderArray = SubfolderPath.Split(System.IO.Path.DirectorySeparatorChar);
					if (SubfolderArray.Length > 0)
					{
						drPending["Distributor"] = SubfolderArray[0];
						if (SubfolderArray.Length > 1)
							drPending["Partner"] = SubfolderArray[1];
					}
					// One subfolder level (a distributor folder) marks the partner step as done;
					// two or more levels leave the partner step open.
					drPending["ConfirmedPartner"] = SubfolderArray.Length < 2;
					drPending["ConfirmedDistributor"] = SubfolderArray.Length < 1;
				}
				else
				{
					drPending["ConfirmedPartner"] = true;
					drPending["ConfirmedDistributor"] = true;
				}
			}

			// Caricamento documento xml per determinare lo stato ordine
			XmlDocument xmlDoc = new XmlDocument();
			// All order attributes come from the first child node of the document element.
			// Optional attributes missing there keep the defaults above, and a flag counts as true
			// only for the text "true", in any letter case.
			xmlDoc.LoadXml(System.IO.File.ReadAllText(FilePath));
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["Login"] != null)
				drPending["Login"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Login"].Value;
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["Name"] != null)
				drPending["Name"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Name"].Value;
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["Disabled"] != null)
				drPending["Disabled"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Disabled"].Value.ToLower() == "true";
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["Demo"] != null)
				drPending["Demo"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Demo"].Value.ToLower() == "true";
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["Emb"] != null)
				drPending["Emb"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Emb"].Value.ToLower() == "true";
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["Host"] != null)
				drPending["Host"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Host"].Value.ToLower() == "true";
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["SaaS"] != null)
				drPending["SaaS"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["SaaS"].Value.ToLower() == "true";
			if (xmlDoc.DocumentElement.ChildNodes[0].Attributes["Rent"] != null)
				drPending["Rent"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Rent"].Value.ToLower() == "true";

			// Folder names take precedence: the XML Partner and Customer_ISO attributes fill
			// Partner and Distributor only when the folder path gave nothing.
			if (string.IsNullOrWhiteSpace(drPending["Partner"].ToString()) && xmlDoc.DocumentElement.ChildNodes[0].Attributes["Partner"] != null)
				drPending["Partner"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Partner"].Value;
			if (string.IsNullOrWhiteSpace(drPending["Distributor"].ToString()) && xmlDoc.DocumentElement.ChildNodes[0].Attributes["Customer_ISO"] != null)
				drPending["Distributor"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Customer_ISO"].Value;

			// Recupero la data dal nome del file
			// LicOrd20121008160120.855§R1.asp270.xml
			string sFileName = System.IO.Path.GetFileName(FilePath);
			// The 14 characters after the type prefix are cut into year (4), month, day, hour,
			// minute and second (2 each), and joined as "yyyy-MM-ddTHH:mm:ss". A name shorter than
			// the prefix plus 14 characters makes Substring throw before the fallback below is
			// reached.
			int orderFilePrefixPos = FilePrefix.Length;
			string sFileDate =
				sFileName.Substring(orderFilePrefixPos, 4) + "-" +
				sFileName.Substring(orderFilePrefixPos + 4, 2) + "-" +
				sFileName.Substring(orderFilePrefixPos + 6, 2) + "T" +
				sFileName.Substring(orderFilePrefixPos + 8, 2) + ":" +
				sFileName.Substring(orderFilePrefixPos + 10, 2) + ":" +
				sFileName.Substring(orderFilePrefixPos + 12, 2);
			DateTime dtOrder;
			// Characters that do not form a valid date fall back to the current time, which puts
			// the row last in the ascending sort.
			if (!DateTime.TryParse(sFileDate, out dtOrder))
			{
				// se non riesco a determinare la data uso quella corrente
				drPending["DateTime"] = DateTime.Now;
			}
			else
				drPending["DateTime"] = dtOrder;

			// Recupero il codice licenza e sublicenza e richiedente
			drPending["Code"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Code"].Value;
			// Licence orders pass false, so Sub stays DBNull here and AddLicenceOrder fills it
			// afterwards. Code, read just above, has no null check, unlike the optional
			// attributes.
			if (bSetSubLicence)
				drPending["Sub"] = xmlDoc.DocumentElement.ChildNodes[0].Attributes["Sub"].Value;

			// For licence orders, Sub is still DBNull here and converts to an empty string, so
			// only Code decides. Example: Code "NEW" gives true, and an Upgrade is always a sale
			// order whatever its codes.
			drPending["SaleOrder"] = drPending["Code"].ToString() == "NEW" || drPending["Sub"].ToString() == "NEW" || drPending["OrderType"].ToString() == "Upgrade";
			
			return true;
		}
		return false;
	}

	//---------------------------------------------------------------------------
	private DataRow AddLicenceOrder(DataRow drPending, string FilePath, string RootPath)
	{
		// Only rows that were actually filled get a sub-licence. A "NEW" licence gets "NEW"; any
		// other licence gets "--", which the click handlers later blank for messages or leave out
		// of URLs.
		if (SetOrderInfo(drPending, FilePath, RootPath, "Licence", "LicOrd", false))
		{
			if (drPending["Code"].ToString() == "NEW")
			{
				drPending["Sub"] = "NEW";
			}
			else
			{
				drPending["Sub"] = "--";
			}
		}

		return drPending;
	}

	//---------------------------------------------------------------------------
	private DataRow AddSubLicenceOrder(DataRow drPending, string FilePath, string RootPath)
	{
		// Sub-licence orders read their Sub attribute from the XML.
		SetOrderInfo(drPending, FilePath, RootPath, "Sub-Licence", "SubOrd", true);
		return drPending;
	}

	//---------------------------------------------------------------------------
	private DataRow AddItemsOrder(DataRow drPending, string FilePath, string RootPath)
	{
		// SetOrderInfo counts every Upgrade row as a sale order, whatever its codes.
		SetOrderInfo(drPending, FilePath, RootPath, "Upgrade", "ItmOrd", true);
		return drPending;
	}

	//---------------------------------------------------------------------------
	private void Master_ConfirmationYES(object sender, ConfirmationEventArgs e)
	{
		// The parameter collection attached when the dialog was opened comes back in
		// e.ConfirmationParameters, so each case reads the keys its opener added.
		switch (e.ConfirmationType)
		{
			case MagoWrapper.ConfirmationTypes.MovePending:
				string FilePath			= e.ConfirmationParameters["FilePath"];
				string MoveToSubPath	= e.ConfirmationParameters["MoveToSubPath"];
				// MoveToSubPath is relative to the pending root and starts and ends with a
				// separator, as the checkbox handlers build it.
				MoveOrder(FilePath, MoveToSubPath);
				// A redirect with true ends the response, so the page reloads and rescans the
				// folders to show the new state; the break after it is never reached.
				Response.Redirect("~/Pending.aspx", true);
				break;

			case MagoWrapper.ConfirmationTypes.ConfirmPendingNoSaleOrder:
				// Orders without a sale order get a second dialog. The same parameters are passed
				// on under ConfirmPendingFinal, so a second Yes lands in the next case.
				Master.ShowConfirmation(
					MagoWrapper.ConfirmationTypes.ConfirmPendingFinal,
					e.ConfirmationParameters,
					GetLocalResourceObject("ConfirmTitle").ToString(),
					string.Format(
						GetLocalResourceObject("ConfirmMessageNoSaleOrder").ToString(),
						e.ConfirmationParameters["Licence"],
						e.ConfirmationParameters["SubLicence"],
						e.ConfirmationParameters["Order"],
						HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(e.ConfirmationParameters["FilePath"]))
					)
				);
				break;

			case MagoWrapper.ConfirmationTypes.ConfirmPendingFinal:
				// On failure there is no redirect, so any error dialog ConfirmOrder opened stays
				// visible; a failure without a status message simply leaves the page as it is.
				if (ConfirmOrder(
					e.ConfirmationParameters["Order"],
					e.ConfirmationParameters["Licence"],
					e.ConfirmationParameters["SubLicence"],
					e.ConfirmationParameters["FilePath"]
				))
					Response.Redirect("~/Pending.aspx", true);
				break;

			case MagoWrapper.ConfirmationTypes.DeletePending:
				// FilePath is the local declared in the MovePending section. All switch sections
				// share one scope, so it is reassigned here.
				FilePath = e.ConfirmationParameters["FilePath"];
				DeleteOrder(FilePath);
				Response.Redirect("~/Pending.aspx", true);
				break;
		}
	}
	//---------------------------------------------------------------------------
	private void Master_ConfirmationNO(object sender, ConfirmationEventArgs e)
	{
		// Any No answer reloads the page, which rebuilds the grid from the files and so undoes a
		// checkbox the user toggled.
		Response.Redirect("~/Pending.aspx", true);
	}
	//---------------------------------------------------------------------------
	private bool MoveOrder(string FilePath, string PendingSubFolder)
	{
		string PendingRootFolderPath = MagoWrapper.GetPendingPath(Session, Server, true);

		string FileName = System.IO.Path.GetFileName(FilePath);
		
		// This is plain concatenation, so the sub-path must start and end with a separator.
		// Example: a root of C:\Pend, sub-path "\D1\" and name o.xml give C:\Pend\D1\o.xml.
		string NewPath = PendingRootFolderPath + PendingSubFolder + FileName;

		// The comparison ignores letter case, so no move is attempted when the order is already in
		// the target folder. File.Move throws if another file of that name already exists there.
		if (string.Compare(FilePath, NewPath, true) != 0)
		{
			System.IO.File.Move(FilePath, NewPath);
		}

		// Always returns true; a failed move surfaces as an exception from File.Move instead.
		return true;
	}

	//---------------------------------------------------------------------------
	private bool DeleteOrder(string FilePath)
	{
		string FileName = System.IO.Path.GetFileName(FilePath);

		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(System.IO.File.ReadAllText(FilePath));

		// DeleteNotes receives the parsed root element of the order while the file still exists;
		// the loaded XML is not saved, because the file is deleted next.
		MagoWrapper.DeleteNotes(xmlDoc.DocumentElement);

		System.IO.File.Delete(FilePath);

		return true;
	}

	//------------------------------------------------------------------------------
	private string ConfirmedLicence
	{
		// Kept in Session so the value survives the redirect after a confirmation; a missing entry
		// reads as "".
		set { Session["PendingConfirmedLicence"] = value; }
		get { return Session["PendingConfirmedLicence"] != null ? (string)Session["PendingConfirmedLicence"] : ""; }
	}

	//------------------------------------------------------------------------------
	private string ConfirmedSubLicence
	{
		// Same Session pattern as ConfirmedLicence, filled only when the response has a
		// sub-licence node.
		set { Session["PendingConfirmedSubLicence"] = value; }
		get { return Session["PendingConfirmedSubLicence"] != null ? (string)Session["PendingConfirmedSubLicence"] : ""; }
	}

	//---------------------------------------------------------------------------
	private bool ConfirmOrder(string OrderType, string Licence, string SubLicence, string FilePath)
	{
		// These are out values from GetData, which SetMagoNetError inspects to decide whether the
		// call failed.
		int loginManagerResult = 0, taskBuilderPort = 0;

		NameValueCollection paramList = new NameValueCollection();

		string LogPrefix = string.Empty;
		// The display type picks the file name prefix used for date parsing and the XMLOrderType
		// sent to the service. An unknown type leaves the prefix empty, so the date would be cut
		// from the start of the name.
		switch (OrderType)
		{
			case "Licence":
				LogPrefix = "LicOrd";
				paramList.Add("XMLOrderType", "Licence");
				break;
			case "Sub-Licence":
				LogPrefix = "SubOrd";
				paramList.Add("XMLOrderType", "SubLicence");
				break;
			case "Upgrade":
				LogPrefix = "ItmOrd";
				paramList.Add("XMLOrderType", "Items");
				break;
		}

		// The name is sliced as in SetOrderInfo. The text form is later sent as the customer order
		// number, and the parsed value as the order date in sortable "s" format.
		string fileName = System.IO.Path.GetFileName(FilePath);

		// Estraggo la data/ora dal nome del file
		string fileDate =
			fileName.Substring(LogPrefix.Length, 4) + "-" +
			fileName.Substring(LogPrefix.Length + 4, 2) + "-" +
			fileName.Substring(LogPrefix.Length + 6, 2) + "T" +
			fileName.Substring(LogPrefix.Length + 8, 2) + ":" +
			fileName.Substring(LogPrefix.Length + 10, 2) + ":" +
			fileName.Substring(LogPrefix.Length + 12, 2);
		DateTime dtOrder;
		if (!DateTime.TryParse(fileDate, out dtOrder))
		{
			// se non riesco a determinare la data uso quella corrente
			dtOrder = DateTime.Now;
		}

		switch (OrderType)
		{
			// A licence order with a licence code always sends update and auto-create flags from
			// appSettings. Only a NEW licence that also has a sub-licence adds sub-licence and
			// order-creation requests. Example: "NEW" plus "NEW" sends both; an existing licence
			// sends only the licence part.
			case "Licence":
				if (!string.IsNullOrWhiteSpace(Licence))
				{
					paramList.Add("AskLicence", Licence);
					paramList.Add("AskUpdateLicence", "True");
					// An appSettings key missing from web.config is added with a null value.
					paramList.Add("AskCreateMissingPartner", ConfigurationManager.AppSettings["AutoCreateMissingPartners"]);
					paramList.Add("AskCreateMissingCustomer", ConfigurationManager.AppSettings["AutoCreateMissingCustomers"]);

					if (Licence == "NEW")
					{
						if (!string.IsNullOrWhiteSpace(SubLicence))
						{
							paramList.Add("AskSubLicence", SubLicence);
							paramList.Add("AskUpdateSubLicence", "True");
							paramList.Add("AskCreateMissingSubCustomer", ConfigurationManager.AppSettings["AutoCreateMissingSubCustomers"]);

							paramList.Add("AskCreateMissingSubCustomerNotify", "True");
							paramList.Add("AskCreateMissingSubCustomerTechnician", "True");

							paramList.Add("AskCreateLicenceOrders", "True");
							paramList.Add("AskCreateFreeOrders", "True");
							paramList.Add("AskCreateDemoOrders", "True");

							paramList.Add("AskCustomerOrderNo", fileDate);
							paramList.Add("AskCustomerOrderDate", dtOrder.ToString("s", CultureInfo.InvariantCulture.DateTimeFormat));

						}
					}
				}
				break;

			case "Sub-Licence":
				// Both codes are required; without them, only XMLOrderType is sent.
				if (!string.IsNullOrWhiteSpace(Licence) && !string.IsNullOrWhiteSpace(SubLicence))
				{
					paramList.Add("AskLicence", Licence);
					paramList.Add("AskSubLicence", SubLicence);
					paramList.Add("AskUpdateSubLicence", "True");
					paramList.Add("AskCreateMissingSubCustomer", ConfigurationManager.AppSettings["AutoCreateMissingSubCustomers"]);

					paramList.Add("AskCreateMissingSubCustomerNotify", "True");
					paramList.Add("AskCreateMissingSubCustomerTechnician", "True");
					// The order-creation flags and customer order number and date are requested
					// only when a new sub-licence is created.
					if (SubLicence == "NEW")
					{
						paramList.Add("AskCreateLicenceOrders", "True");
						paramList.Add("AskCreateFreeOrders", "True");
						paramList.Add("AskCreateDemoOrders", "True");

						paramList.Add("AskCustomerOrderNo", fileDate);
						paramList.Add("AskCustomerOrderDate", dtOrder.ToString("s", CultureInfo.InvariantCulture.DateTimeFormat));
					}
				}
				break;

			case "Upgrade":
				// Come se il sublicense fosse per forza != NEW
				if (!string.IsNullOrWhiteSpace(Licence) && !string.IsNullOrWhiteSpace(SubLicence))
				{
					// Upgrades always request order creation once both codes are present, with no
					// sub-licence update flags.
					paramList.Add("AskLicence", Licence);
					paramList.Add("AskSubLicence", SubLicence);

					paramList.Add("AskCreateLicenceOrders", "True");
					paramList.Add("AskCreateFreeOrders", "True");
					paramList.Add("AskCreateDemoOrders", "True");

					paramList.Add("AskCustomerOrderNo", fileDate);
					paramList.Add("AskCustomerOrderDate", dtOrder.ToString("s", CultureInfo.InvariantCulture.DateTimeFormat));
				}
				break;
		}

		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml(System.IO.File.ReadAllText(FilePath));

		// The confirmed folder is derived from the order's file name without extension. CopyNotes
		// gets the order's root element and that folder, and returns a list of paths that are
		// deleted after a successful confirmation.
		string ConfirmedPath = MagoWrapper.GetConfirmedPath(Server, System.IO.Path.GetFileNameWithoutExtension(FilePath));
		ArrayList CopiedNotes = MagoWrapper.CopyNotes(xmlDoc.DocumentElement, ConfirmedPath);

		bool isError = false;
		// The order XML itself is recorded as a note pointing at its copy in the confirmed folder,
		// and saved there. The service is called only when AddNote returns true.
		if (MagoWrapper.AddNote(	xmlDoc.DocumentElement, 
						ConfirmedPath + "\\" + System.IO.Path.GetFileName(FilePath), 
						GetLocalResourceObject("XmlOrder").ToString(), 
						DateTime.Now, Session["User"].ToString(), 
						out isError
						))
		{
			xmlDoc.Save(ConfirmedPath + "\\" + System.IO.Path.GetFileName(FilePath));

			string XMLOrder = xmlDoc.DocumentElement.OuterXml;
			// The whole order XML, wrapped in double quotes, travels as the XMLOrder parameter.
			paramList.Add("XMLOrder", "\"" + XMLOrder + "\"");

			XmlDocument xResponseDoc = MagoWrapper.GetData(Session, Server, "webLicenceOrder", paramList, out loginManagerResult, out taskBuilderPort, null);
			// Processing continues only when SetMagoNetError returns false for the result codes
			// and a response document came back.
			if (!Master.SetMagoNetError(loginManagerResult, taskBuilderPort))
				if (xResponseDoc != null)
				{
					XmlNamespaceManager nsMgr = new XmlNamespaceManager(xResponseDoc.NameTable);
					// Response nodes sit in this schema namespace, so the XPath queries below need
					// the "maxs" prefix mapping.
					nsMgr.AddNamespace("maxs", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicenceOrder.xsd");

					// Controllo un eventuale messaggio di errore nel recupero licenza
					XmlNode nodeStatusMsg = xResponseDoc.DocumentElement.SelectSingleNode("maxs:ReportData/maxs:StatusMsg", nsMgr);
					// A non-empty StatusMsg is shown as an error. The pending file stays in place,
					// while the copy already saved to the confirmed folder remains.
					if ((nodeStatusMsg != null) && (nodeStatusMsg.InnerText != ""))
					{
						Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.ErrorMessage, null, GetLocalResourceObject("ConfirmFailure").ToString(), nodeStatusMsg.InnerText);

						return false;
					}

					// Success requires an AskLicence node; its text becomes ConfirmedLicence,
					// which Page_Load shows after the redirect. Without the node, the method
					// returns false with no message.
					XmlNode nodeLicence = xResponseDoc.DocumentElement.SelectSingleNode("maxs:ReportData/maxs:AskLicence", nsMgr);
					if (nodeLicence != null)
					{
						ConfirmedLicence = nodeLicence.InnerText;

						XmlNode nodeSubLicence = xResponseDoc.DocumentElement.SelectSingleNode("maxs:ReportData/maxs:AskSubLicence", nsMgr);
						if (nodeSubLicence != null)
						{
							ConfirmedSubLicence = nodeSubLicence.InnerText;
						}

						// Elimino l'ordine e le risposte allegate (se presenti) dalla cartella di accodamento
						for (int idx = 0; idx < CopiedNotes.Count; idx++)
						{
							// Each listed file is deleted, and its folder too once it is empty;
							// after the loop, the pending order file itself is removed.
							System.IO.File.Delete(CopiedNotes[idx].ToString());
							
							if (System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(CopiedNotes[idx].ToString())).Length == 0)
							{
								System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(CopiedNotes[idx].ToString()));
							}
						}
						System.IO.File.Delete(FilePath);

                        // Refreshes the master's licence list and current-licence selection after
                        // the confirmation changed them.
                        Master.LoadLicences(DateTime.Today, false, false, false, "", false, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                        Master.ResetCurrentLicence(false, false);
						return true;
					}
				}
		}

		return false;
	}

	//-------------------------------------------------------------------------------
	private bool GetOrderInfo(
		GridViewRow OrderRow,
		out string OrderType,
		out bool HasSaleOrder,
		out string Licence,
		out string SubLicence,
		out string Partner,
		out string Distributor,
		out string Login,
		out string FilePath
	)
	{
		// Values are read back from the rendered grid row, not the DataTable. The col fields give
		// the cell indexes, Partner and Distributor come from the checkbox texts, and the file
		// path from the last cell, which RowDataBound hides but still renders.
		if (OrderRow != null)
		{
			OrderType = ((LinkButton)OrderRow.Cells[colOrderType].Controls[0]).Text;
			HasSaleOrder = ((CheckBox)OrderRow.FindControl("cbHasSaleOrder")).Checked;
			Licence = OrderRow.Cells[colLicence].Text;
			SubLicence = OrderRow.Cells[colSubLicence].Text;
			Partner = ((CheckBox)OrderRow.FindControl("cbConfirmedPartner")).Text;
			Distributor = ((CheckBox)OrderRow.FindControl("cbConfirmedDistributor")).Text;
			Login = OrderRow.Cells[colLogin].Text;
			FilePath = OrderRow.Cells[OrderRow.Cells.Count - 1].Text;

			return true;
		}

		// A null row gives empty strings and false, so callers can skip on the return value.
		OrderType = string.Empty;
		HasSaleOrder = false;
		Licence = string.Empty;
		SubLicence = string.Empty;
		Partner = string.Empty;
		Distributor = string.Empty;
		Login = string.Empty;
		FilePath = string.Empty;

		return false;
	}

	#region "Events Handler"

	//-------------------------------------------------------------------------------
	protected void btDeleteOrder_Click(object sender, EventArgs e)
	{
		Button btErase = (Button)sender;
		// The button sits in a cell inside the grid row, hence Parent.Parent.
		GridViewRow grv = (GridViewRow)btErase.Parent.Parent;

		bool HasSaleOrder = false;

		string OrderType;
		string Licence;
		string SubLicence;
		string Partner;
		string Distributor;
		string Login;
		string FilePath;
		if (GetOrderInfo(grv, out OrderType, out HasSaleOrder, out Licence, out SubLicence, out Partner, out Distributor, out Login, out FilePath))
		{
			// "--" marks a licence order without a sub-licence and is blanked for the message
			// text.
			if (SubLicence == "--")
				SubLicence = string.Empty;

			NameValueCollection paramList = new NameValueCollection();
			// Only the path is carried; Master_ConfirmationYES deletes the file on Yes.
			paramList.Add("FilePath", FilePath);

			Master.ShowConfirmation(
				MagoWrapper.ConfirmationTypes.DeletePending, 
				paramList, 
				GetLocalResourceObject("DeleteTitle").ToString(),
				string.Format(
					GetLocalResourceObject("DeleteMessage").ToString(),
					Licence, 
					SubLicence, 
					OrderType,
					Login,
					Partner,
					Distributor,
					HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(FilePath))
				)
			);
		}
	}

	//-------------------------------------------------------------------------------
	protected void btEditOrder_Click(object sender, EventArgs e)
	{
		Button btEdit = (Button)sender;
		GridViewRow grv = (GridViewRow)btEdit.Parent.Parent;

		bool HasSaleOrder = false;

		string OrderType;
		string Licence;
		string SubLicence;
		string Partner;
		string Distributor;
		string Login;
		string FilePath;
		// Editing goes through Licence.aspx with the order path; a "--" sub-licence is left out of
		// the query string.
		if (GetOrderInfo(grv, out OrderType, out HasSaleOrder, out Licence, out SubLicence, out Partner, out Distributor, out Login, out FilePath))
		{
			// Rimuovo il flag ConfirmedOrder nell'ordine, per poterlo editare
			Master.ReOpenOrder(FilePath);

			// Apro la form licenze
			Response.Redirect(
				"~/Licence.aspx?Code=" + HttpUtility.UrlEncode(Licence) +
				((SubLicence != "--") ? "&Sub=" + HttpUtility.UrlEncode(SubLicence) : "") +
				"&Order=" + HttpUtility.UrlEncode(FilePath),
				true
			);
		}
	}

	//-------------------------------------------------------------------------------
	protected void cbConfirmedPartner_CheckedChanged(object sender, EventArgs e)
	{
		// CheckedChanged fires on postback after the user toggles the box, so Checked is already
		// the new state; the file moves only after Yes.
		CheckBox ChkBox = (CheckBox)sender;
		GridViewRow grv = (GridViewRow)ChkBox.Parent.Parent;

		bool HasSaleOrder = false;

		string OrderType;
		string Licence;
		string SubLicence;
		string Partner;
		string Distributor;
		string Login;
		string FilePath;
		if (GetOrderInfo(grv, out OrderType, out HasSaleOrder, out Licence, out SubLicence, out Partner, out Distributor, out Login, out FilePath))
		{
			if (SubLicence == "--")
				SubLicence = string.Empty;

			NameValueCollection paramList = new NameValueCollection();
			paramList.Add("FilePath", FilePath);

			// Visualzza popup dialog con Yes/No
			if (ChkBox.Checked)
			{
				// Partner confirmation moves the order up from \Distributor\Partner\ to
				// \Distributor\, which SetOrderInfo reads as partner-confirmed. Example:
				// distributor D1 gives "\D1\".
				paramList.Add("MoveToSubPath", "\\" + Distributor + "\\");

				Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.MovePending, 
					paramList, 
					GetLocalResourceObject("ConfirmTitle").ToString(),
					string.Format(
						GetLocalResourceObject("ConfirmMessage").ToString(),
						Licence,
						SubLicence,
						OrderType,
						Login,
						Partner,
						Distributor,
						HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(FilePath))
					)
				);
			}
			else // unchecked
			{
				// Undoing moves the order back down: D1 and P1 give "\D1\P1\"; an empty Partner
				// would give "\D1\\".
				paramList.Add("MoveToSubPath", "\\" + Distributor + "\\" + Partner + "\\");

				Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.MovePending, 
						paramList, 
						GetLocalResourceObject("UnConfirmTitle").ToString(),
						string.Format(
						GetLocalResourceObject("UnConfirmMessage").ToString(),
						Licence,
						SubLicence,
						OrderType,
						Login,
						Partner,
						Distributor,
						HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(FilePath))
					)
				);
			}
		}
	}

	//-------------------------------------------------------------------------------
	protected void cbConfirmedDistributor_CheckedChanged(object sender, EventArgs e)
	{
		CheckBox ChkBox = (CheckBox)sender;
		GridViewRow grv = (GridViewRow)ChkBox.Parent.Parent;

		bool HasSaleOrder = false;

		string OrderType;
		string Licence;
		string SubLicence;
		string Partner;
		string Distributor;
		string Login;
		string FilePath;
		if (GetOrderInfo(grv, out OrderType, out HasSaleOrder, out Licence, out SubLicence, out Partner, out Distributor, out Login, out FilePath))
		{
			if (SubLicence == "--")
				SubLicence = string.Empty;

			NameValueCollection paramList = new NameValueCollection();
			paramList.Add("FilePath", FilePath);

			// Visualzza popup dialog con Yes/No
			if (ChkBox.Checked)
			{
				// Distributor confirmation moves the order to the root, which reads as confirmed
				// at both levels.
				paramList.Add("MoveToSubPath", "\\");

				Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.MovePending, 
						paramList, 
						GetLocalResourceObject("ConfirmTitle").ToString(),
						string.Format(
						GetLocalResourceObject("ConfirmMessage").ToString(),
						Licence,
						SubLicence,
						OrderType,
						Login,
						Partner,
						Distributor,
						HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(FilePath))
					)
				);
			}
			else // unchecked
			{
				// Undoing puts the order back in its distributor folder, where it counts as
				// partner-confirmed only.
				paramList.Add("MoveToSubPath", "\\" + Distributor + "\\");

				Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.MovePending, 
						paramList, 
						GetLocalResourceObject("UnConfirmTitle").ToString(),
						string.Format(
						GetLocalResourceObject("UnConfirmMessage").ToString(),
						Licence,
						SubLicence,
						OrderType,
						Login,
						Partner,
						Distributor,
						HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(FilePath))
					)
				);
			}
		}
	}
	
	//-------------------------------------------------------------------------------
	protected void cbConfirmedAdmin_CheckedChanged(object sender, EventArgs e)
	{
		CheckBox ChkBox = (CheckBox)sender;
		GridViewRow grv = (GridViewRow)ChkBox.Parent.Parent;

		bool HasSaleOrder = false;
		
		string OrderType;
		string Licence;
		string SubLicence;
		string Partner;
		string Distributor;
		string Login;
		string FilePath;
		if (GetOrderInfo(grv, out OrderType, out HasSaleOrder, out Licence, out SubLicence, out Partner, out Distributor, out Login, out FilePath))
		{
			if (SubLicence == "--")
				SubLicence = string.Empty;

			NameValueCollection paramList = new NameValueCollection();
			paramList.Add("FilePath", FilePath);
			// Order, Licence and SubLicence travel with the dialog, so the Yes handler can call
			// ConfirmOrder without the grid row.
			paramList.Add("Order", OrderType);
			paramList.Add("Licence", Licence);
			paramList.Add("SubLicence", SubLicence);

			// Visualzza popup dialog con Yes/No
			Master.ShowConfirmation(
				HasSaleOrder ? MagoWrapper.ConfirmationTypes.ConfirmPendingFinal : MagoWrapper.ConfirmationTypes.ConfirmPendingNoSaleOrder, 
				paramList, 
				GetLocalResourceObject("ConfirmTitle").ToString(),
				string.Format(
					GetLocalResourceObject("ConfirmMessage").ToString(),
					Licence, 
					SubLicence, 
					OrderType,
					Login,
					Partner,
					Distributor,
					HttpUtility.UrlDecode(System.IO.Path.GetFileNameWithoutExtension(FilePath))
				)
			);
		}
	}

	//-------------------------------------------------------------------------------
	protected void gvPending_PageIndexChanging(Object sender, GridViewPageEventArgs e)
	{
		// Paging uses the Session view from the last full load; if the session lost it, the page
		// index stays unchanged.
		if (Session["PendingRequest"] != null)
		{
			gvPending.PageIndex = e.NewPageIndex;
			gvPending.DataSource = (DataView)Session["PendingRequest"];
			gvPending.DataBind();
		}
	}

	//-------------------------------------------------------------------------------
	protected void gvPending_RowDataBound(Object sender, GridViewRowEventArgs e)
	{
		// The last cell holds the order file path. It is hidden in every non-pager row but stays
		// in the markup, so GetOrderInfo and the notes grid can read it.
		if (e.Row.RowType != DataControlRowType.Pager)
			e.Row.Cells[e.Row.Cells.Count - 1].Style.Add("display", "none");

		if (e.Row.RowType == DataControlRowType.DataRow)
		{
			if (e.Row.DataItem != null)
			{
				// User logged (ask always the current user to handle admin profile)
				string role = MagoWrapper.GetRole(Session, Server);

				DataRowView dr = (DataRowView)e.Row.DataItem;

				Button btShowPDF = (Button)e.Row.FindControl("btShowPDF");
				string Code = dr["Code"].ToString();
				string Sub = dr["Sub"].ToString();
				string FilePath = dr["FilePath"].ToString();
				string Login = dr["Login"].ToString();

				// PDF.aspx opens in a new window with the order path and licence; a "--"
				// sub-licence is left out.
				btShowPDF.OnClientClick =
					"window.open('PDF.aspx?Order=" + HttpUtility.UrlEncode(FilePath) +
					"&Licence=" + HttpUtility.UrlEncode(Code) +
					((Sub != "--") ? "&SubLicence=" + HttpUtility.UrlEncode(Sub) : "") +
					"', '_blank', 'resizable=yes,scrollbars=yes,toolbar=yes,menubar=yes,location=no')";

				// Checkbox abilitati a seconda del ruolo
				// Checkbox di Partner e distributor
				CheckBox cbConfirmedPartner = (CheckBox)e.Row.FindControl("cbConfirmedPartner");
				CheckBox cbConfirmedDistributor = (CheckBox)e.Row.FindControl("cbConfirmedDistributor");
				CheckBox cbConfirmedAdmin = (CheckBox)e.Row.FindControl("cbConfirmedAdmin");

				// The Checked states come from data binding, so enabling depends on what is
				// already confirmed. Example: a distributor viewing a row in the root sees both
				// boxes disabled, while an admin can toggle all three.
				cbConfirmedPartner.Enabled =																// abilitato se:
					(MagoWrapper.IsAdmin(role)) || 														//	utente amministratore
					(MagoWrapper.IsDistributor(role) && !cbConfirmedDistributor.Checked) ||				//  utente distributor e non attivato da admin
					(MagoWrapper.IsPartner(role) && !cbConfirmedPartner.Checked);						//  utente partner e non attivato da partner

				cbConfirmedDistributor.Enabled =											// abilitato se:
					(MagoWrapper.IsAdmin(role)) ||														//	utente amministratore
					(MagoWrapper.IsDistributor(role) && !cbConfirmedDistributor.Checked);				//  utente distributor e non attivato da admin

				cbConfirmedAdmin.Enabled =
					(MagoWrapper.IsAdmin(role));													// abilitato se: utente amministratore


				// Se l'ordine appartiene a un altro partner, non abilito bottoni di modifica ed elimina
				Button btErase = (Button)e.Row.FindControl("btDeleteOrder");
				Button btEdit = (Button)e.Row.FindControl("btEditOrder");
				// Edit and delete are offered only to the login stored in the order; for that
				// user, the role rule matches the partner checkbox.
				if (Login != Session["User"].ToString())
				{
					btEdit.Enabled = false;
					btErase.Enabled = false;
				}
				else
				{
					btEdit.Enabled = btErase.Enabled = 
						(MagoWrapper.IsAdmin(role)) ||													// abilitato se: utente amministratore
						(MagoWrapper.IsDistributor(role) && !cbConfirmedDistributor.Checked) ||			// Nota: distr/partner possono abilitare controllo
						(MagoWrapper.IsPartner(role) && !cbConfirmedPartner.Checked);					// soltanto se non lo ha già fatto l'amministratore
				}

				GridView gvNotes = (GridView)e.Row.FindControl("gvNotes");
				if (gvNotes != null)
				{
					XmlDocument xmlDoc = new XmlDocument();
					// The order file is read again for each bound row to build its note list.
					xmlDoc.LoadXml(System.IO.File.ReadAllText(FilePath));

					DataTable dt = new DataTable("Notes");
					dt.Columns.Add("Note", typeof(string));
					dt.Columns.Add("AttachFile", typeof(string));
					dt.Columns.Add("AttachPath", typeof(string));
					dt.Columns.Add("Login", typeof(string));
					dt.Columns.Add("TimeStamp", typeof(DateTime));
					dt.Columns.Add("LastNote", typeof(bool));

					// Every child of the root element with a Note or Attach attribute becomes a
					// note row, in document order. A missing login falls back to the order's
					// login, and a missing timestamp to now; timestamps parse with the invariant
					// culture.
					for (int idx = 0; idx < xmlDoc.DocumentElement.ChildNodes.Count; idx++)
					{
						XmlNode xmlAttach = xmlDoc.DocumentElement.ChildNodes[idx];
						if (xmlAttach.Attributes["Attach"] != null || xmlAttach.Attributes["Note"] != null)
						{
							DataRow drNote = dt.NewRow();

							// Inserisco la nota
							if (xmlAttach.Attributes["Note"] != null)
								drNote["Note"] = xmlAttach.Attributes["Note"].Value;
							else
								drNote["Note"] = string.Empty;

							// Inserisco il path dell'allegato
							if (xmlAttach.Attributes["Attach"] != null)
							{
								drNote["AttachFile"] = System.IO.Path.GetFileName(xmlAttach.Attributes["Attach"].Value);
								drNote["AttachPath"] = xmlAttach.Attributes["Attach"].Value;
							}
							else
							{
								drNote["AttachFile"] = string.Empty;
								drNote["AttachPath"] = string.Empty;
							}

							// Inserisco login
							if (xmlAttach.Attributes["NoteLogin"] != null)
								drNote["Login"] = xmlAttach.Attributes["NoteLogin"].Value;
							else
								drNote["Login"] = Login;

							// Inserisco data/ora
							if (xmlAttach.Attributes["NoteTimeStamp"] != null)
								drNote["TimeStamp"] = DateTime.Parse(xmlAttach.Attributes["NoteTimeStamp"].Value, System.Globalization.DateTimeFormatInfo.InvariantInfo);
							else
								drNote["TimeStamp"] = DateTime.Now;

							drNote["LastNote"] = false;

							dt.Rows.Add(drNote);
						}
					}

					// Only the final row is flagged, so gvNotes_RowDataBound can allow removing
					// just the newest note.
					if (dt.Rows.Count > 0)
						dt.Rows[dt.Rows.Count - 1]["LastNote"] = true;

					DataView dv = new DataView(dt);
					gvNotes.DataSource = dv;
					gvNotes.DataBind();
				}
			}
		}
	}

	//-------------------------------------------------------------------------------
	protected void gvPending_RowCommand(object sender, GridViewCommandEventArgs e)
	{
		// condizione di controllo nel caso in cui siano attivi piu' controlli nella gridview
		int RowIndex;
		// CommandArgument is a row index on the current page for these row commands; commands with
		// a non-numeric argument are ignored.
		if (Int32.TryParse(e.CommandArgument.ToString(), out RowIndex))
		{
			bool HasSaleOrder = false;
			
			// determinazione attributi riga
			string OrderType;
			string Licence;
			string SubLicence;
			string Partner;
			string Distributor;
			string Login;
			string FilePath;
			if (GetOrderInfo(gvPending.Rows[RowIndex], out OrderType, out HasSaleOrder, out Licence, out SubLicence, out Partner, out Distributor, out Login, out FilePath))
			{
				if (e.CommandName == "ShowLicence")
				{
					Response.Redirect(
						"~/Licence.aspx?Code=" + HttpUtility.UrlEncode(Licence) +
						((SubLicence != "--") ? "&Sub=" + HttpUtility.UrlEncode(SubLicence) : "") +
						"&Order=" + HttpUtility.UrlEncode(FilePath),
						true
					);
				}
				else if (e.CommandName == "AddNote")
				{
					// The target order path is kept in Session because the upload popup posts back
					// separately to btUploadOK_OnClick.
					PendingAttachXML = FilePath;
					mpUpload.Show();
				}
			}
		}
	}

	//-------------------------------------------------------------------------------
	private string DownloadAttachment
	{
		set { Session["PendingDownloadAttachment"] = value; }
		get { return Session["PendingDownloadAttachment"] != null ? (string)Session["PendingDownloadAttachment"] : ""; }
	}

	//-------------------------------------------------------------------------------
	protected void gvNotes_RowDataBound(Object sender, GridViewRowEventArgs e)
	{
		// The last cell holds the attachment path; it is hidden but still rendered, so the note
		// commands can read it.
		if (e.Row.RowType != DataControlRowType.Pager)
			e.Row.Cells[e.Row.Cells.Count - 1].Style.Add("display", "none");

		if (e.Row.RowType == DataControlRowType.DataRow)
		{
			if (e.Row.DataItem != null)
			{
				// Column 4 holds the remove command; it is disabled unless the note belongs to the
				// current user and is the last one.
				ButtonField delNote = (ButtonField)((DataControlFieldCell)e.Row.Cells[4]).ContainingField;
				DataRowView dr = (DataRowView)e.Row.DataItem;

				string Login = dr["Login"].ToString();
				bool LastNote = (bool)dr["LastNote"];

				if (Login != Session["User"].ToString() || !LastNote)
				{
					e.Row.Cells[4].Enabled = false;
				}
			}
		}
	}

	//-------------------------------------------------------------------------------
	protected void gvNotes_RowCommand(object sender, GridViewCommandEventArgs e)
	{
		if (e.CommandName == "RemoveNote")
		{
			int RowIndex;
			if (Int32.TryParse(e.CommandArgument.ToString(), out RowIndex))
			{
				GridView gvNotes = (GridView)sender;

				// Timestamp and login together identify the note for RemoveNote; the timestamp is
				// reparsed from the rendered cell text with the current culture.
				DateTime TimeStamp	= DateTime.Parse(gvNotes.Rows[RowIndex].Cells[2].Text);
				string Login		= gvNotes.Rows[RowIndex].Cells[3].Text;
				string AttachFile = gvNotes.Rows[RowIndex].Cells[gvNotes.Rows[RowIndex].Cells.Count - 1].Text;

				// The notes grid sits in a cell of a pending row, so Parent.Parent is that row,
				// and its hidden last cell gives the order file.
				GridViewRow grv = (GridViewRow)gvNotes.Parent.Parent;
				string FilePath = grv.Cells[grv.Cells.Count - 1].Text;

				// The attachment file is deleted before the XML entry; a blank or already missing
				// path is skipped.
				if (!string.IsNullOrWhiteSpace(AttachFile))
				{
					if (System.IO.File.Exists(AttachFile))
					{
						System.IO.File.Delete(AttachFile);
					}
				}

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(System.IO.File.ReadAllText(FilePath));
				// The XML is saved only when RemoveNote reports a removal; the redirect reloads
				// the grid either way.
				if (MagoWrapper.RemoveNote(xmlDoc.DocumentElement, TimeStamp, Login))
				{
					xmlDoc.Save(FilePath);
				}

				Response.Redirect("~/Pending.aspx", true);
			}
		}
		else if (e.CommandName == "DownloadFile")
		{
			int RowIndex;
			if (Int32.TryParse(e.CommandArgument.ToString(), out RowIndex))
			{
				GridView gvNotes = (GridView)sender;

				string AttachFile = gvNotes.Rows[RowIndex].Cells[gvNotes.Rows[RowIndex].Cells.Count - 1].Text;

				// Serving the file is left to Page_Load after the redirect.
				DownloadAttachment = AttachFile;

				// Riaggiorno la pagina processando l'azione all'OnPage_Load
				Response.Redirect("~/Pending.aspx", true);
			}
		}
	}

	//-------------------------------------------------------------------------------
	private string PendingAttachXML
	{
		// Set by the AddNote row command and read here on the upload postback; a missing entry
		// reads as "".
		set { Session["Pending_AttachXML"] = value; }
		get { return Session["Pending_AttachXML"] != null ? Session["Pending_AttachXML"].ToString() : ""; }
	}

	//-------------------------------------------------------------------------------
	protected void btUploadOK_OnClick(object sender, System.EventArgs e)
	{
		// A note needs either a file or some text; otherwise the popup is shown again.
		if (fuAttach.HasFile || !string.IsNullOrWhiteSpace(tbNote.Text))
		{
			string AttachPath = string.Empty;
			if (fuAttach.HasFile)
			{
				// Attachments go to a folder keyed by the order file name without extension,
				// stored under the uploaded file's own name.
				AttachPath = MagoWrapper.GetAttachmentsPath(Server, System.IO.Path.GetFileNameWithoutExtension(PendingAttachXML));
				string AttachFile = fuAttach.FileName;

				AttachPath += "\\" + AttachFile;
			}

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(System.IO.File.ReadAllText(PendingAttachXML));

			bool isError = false;
			// The upload is written to disk only after AddNote accepts the note, and the order XML
			// is saved after that.
			if (MagoWrapper.AddNote(xmlDoc.DocumentElement, AttachPath, tbNote.Text, DateTime.Now, Session["User"].ToString(), out isError))
			{
				// Salvo l'allegato
				if (fuAttach.HasFile)
				{
					fuAttach.SaveAs(AttachPath);
				}

				// Salvo l'xml con l'aggiunta del nodo
				xmlDoc.Save(PendingAttachXML);
			}

			// When AddNote reports isError, the AttachExists message names the uploaded file;
			// otherwise the page reloads.
			if (isError)
			{
				Master.ShowConfirmation(MagoWrapper.ConfirmationTypes.ErrorMessage, null, GetLocalResourceObject("AttachFailed").ToString(), string.Format(GetLocalResourceObject("AttachExists").ToString(), fuAttach.FileName));
			}
			else
				Response.Redirect("~/Pending.aspx", true);
		}
		else
		{
			mpUpload.Show();
		}
	}

	#endregion

	/// <summary>
	/// These are cell indexes into gvPending rows, read by GetOrderInfo; they must follow any
	/// change to the grid's column order.
	/// </summary>
	private short colOrderType = 1;
	private short colLicence = 3;
	private short colSubLicence = 4;
	private short colLogin = 13;
	/// <summary>
	/// These controls are declared in the page markup and bound here by their IDs.
	/// </summary>
	protected GridView gvPending;
	protected Panel pnPending;
	protected System.Web.UI.WebControls.Button btHiddenUpload;
	protected System.Web.UI.WebControls.Label lbUpload;
	protected System.Web.UI.WebControls.TableHeaderCell phUpload;
	protected System.Web.UI.WebControls.Label lbUploadFile;
	protected System.Web.UI.WebControls.FileUpload fuAttach;
	protected System.Web.UI.WebControls.Label lbNote;
	protected System.Web.UI.WebControls.TextBox tbNote;
	protected System.Web.UI.WebControls.Button btUploadOK;
	protected System.Web.UI.WebControls.Button btUploadCancel;
	protected System.Web.UI.WebControls.Table tbUpload;
	protected Panel pnUpload;
	protected Panel pnUploadPopup;
	/// <summary>
	/// The modal popup holding the note form; the AddNote command shows it, and it is shown again
	/// when the upload is empty.
	/// </summary>
	protected global::AjaxControlToolkit.ModalPopupExtender mpUpload;
	protected System.Web.UI.UpdatePanel upPanelPopup;
}
