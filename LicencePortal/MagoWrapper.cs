/*
 * Works out the logged-in user's role, partner and ISO code from the session, builds the folder
 * paths for pending, confirmed and attachment files, and runs named reports on remote SOAP
 * services to get back XML or PDF data. Order edits are saved as small XML files in the pending
 * folder, and each file name carries a timestamp and the URL-encoded licence, partner and ISO
 * keys; AddPendingOrders and AddPendingItemsOrders later find the newest matching file and merge
 * its values into the licence data shown to the user. Saving runs Save* → Add* → the SetAttribute
 * family: each setter writes one attribute and reports whether it differs from the current
 * licence, so a file is written only when something changed. Notes and attachments are extra rows
 * in the same order table, and the note helpers carry them over, copy them or delete them. The
 * methods are static and keep no fields, so they share only the session, the configuration and the
 * files on disk.
 */
using System;
using System.Web;
using System.Xml;
using System.IO;
using System.ServiceModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;


public class MagoWrapper
{
    #region LicInfo
    /// <summary>
    /// Values after None are implicit, so ClearLicenceEditing is 1 and each later member is one
    /// more than the one before it; inserting a member mid-list changes the number of every member
    /// after it. The two message kinds sit below zero, apart from the clear and confirm actions.
    /// </summary>
    public enum ConfirmationTypes
    {
        WarningMessage = -2,
        ErrorMessage = -1,
        None = 0,
        ClearLicenceEditing,
        ClearPartner,
        ClearPartnerAddress,
        ClearCustomer,
        ClearCustomerAddress,
        ClearSubLicenceEditing,
        ClearSubCustomer,
        ClearSubCustomerAddress,
        ClearSubCustomerNotify,
        ClearSubCustomerNotifyAddress,
        ClearSubCustomerTechnician,
        ClearSubCustomerTechnicianAddress,
        ClearLicenceItemsUpgrade,
        MovePending,
        ConfirmPendingNoSaleOrder,
        ConfirmPendingFinal,
        DeletePending,
        DeleteUser
    }

    /// <summary>
    /// AddPendingOrders and AddPendingItemsOrders read these modes: None lets them search the
    /// pending folder for the newest matching order, while ReopenOrder makes them load the
    /// requested file and then turn the mode into NewLicence, EditLicence, NewSubLicence,
    /// EditSubLicence or UpgradeLicenceItems, depending on what that file holds.
    /// </summary>
    public enum LicenceEditModes
    {
        None = 0,
        NewLicence,
        EditLicence,
        NewSubLicence,
        EditSubLicence,
        UpgradeLicenceItems,
        ReopenOrder
    }

    /// <summary>
    /// None is 0, so a default PersonTypes value is None.
    /// </summary>
    public enum PersonTypes
    {
        None = 0,
        SubLicence_Customer_Notify,
        SubLicence_Customer_Technician
    }

    /// <summary>
    /// None is 0, so a default CompanyTypes value is None.
    /// </summary>
    public enum CompanyTypes
    {
        None = 0,
        Partner,
        Customer,
        SubLicence_Customer
    }
    #endregion
    public MagoWrapper()
    {
    }

    /// <summary>
    /// Role checks match by prefix, so any role whose name starts with webAdmin, including one with
    /// a suffix, counts as admin; a null Role throws because StartsWith is called on it.
    /// </summary>
    public static bool IsAdmin(string Role)
	{
        return Role.StartsWith("webAdmin");
    }

    /// <summary>
    /// Prefix match as in IsAdmin; GetRole keeps a distributor role only when the session also
    /// holds an ISO code.
    /// </summary>
    public static bool IsDistributor(string Role)
    {
        return Role.StartsWith("webDistributor");
    }

    /// <summary>
    /// Prefix match as in IsAdmin; GetRole keeps a partner role only when the session holds both a
    /// Partner and an ISO code.
    /// </summary>
    public static bool IsPartner(string Role)
    {
        return Role.StartsWith("webPartner");
    }

    /// <summary>
    /// Restituisce il ruolo dell'utente corrente.
    /// Se non logginato restituisce una stringa vuota 
    /// </summary>
    public static string GetRole(System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server)
    {
        // The three public overloads all delegate to the protected overload that has every output;
        // these locals only receive the outputs the caller did not ask for and are then dropped.
        string Password;
        string Partner;
        string ISO;
        bool ManageCustomerCode;
        bool UsersManagement;

        return GetRole(Session, Server, out Password, out Partner, out ISO, out ManageCustomerCode, out UsersManagement);
    }

    /// <summary>
    /// Restituisce il ruolo dell'utente corrente, il codice del Partner (per gli utenti webPartner*) e il codice ISO (per gli utenti webDistributor* e webPartner*).
    /// Se non logginato restituisce una stringa vuota 
    /// </summary>
    public static string GetRole(System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, out string Partner, out string ISO)
    {
        string Password;
        bool ManageCustomerCode;
        bool UsersManagement;

        return GetRole(Session, Server, out Password, out Partner, out ISO, out ManageCustomerCode, out UsersManagement);
    }

    /// <summary>
    /// Restituisce il ruolo dell'utente corrente, i parametri speciali abilitati e se utente con particolari autorizzazioni.
    /// Se non logginato restituisce una stringa vuota 
    /// </summary>
    public static string GetRole(System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, out bool ManageCustomerCode, out bool UsersManagement)
    {
        string Password;
        string Partner;
        string ISO;

        return GetRole(Session, Server, out Password, out Partner, out ISO, out ManageCustomerCode, out UsersManagement);
    }

    /// <summary>
    /// Restituisce il ruolo dell'utente corrente, la Password, il codice del Partner (per gli utenti webPartner*), il codice ISO (per gli utenti webDistributor* e webPartner*), 
    /// i parametri speciali abilitati e se utente con particolari autorizzazioni.
    /// Se non logginato restituisce una stringa vuota 
    /// </summary>
    protected static string GetRole(System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, out string Password, out string Partner, out string ISO, out bool ManageCustomerCode, out bool UsersManagement)
    {
        // Outputs start empty or false, so when there is no session or no Role entry the caller
        // gets an empty role together with empty partner, ISO and password and both flags false.
        ISO = string.Empty;
        Partner = string.Empty;
        Password = string.Empty;
        ManageCustomerCode = false;
        UsersManagement = false;

        if (Session != null && Session["Role"] != null)
        {
            string Role = (string)Session["Role"];

            // A distributor role is kept only if the session holds a non-blank ISO, and a partner
            // role only if it holds non-blank Partner and ISO. Otherwise the role is cleared to an
            // empty string, so callers such as GetPendingPath fall back to the root folder; the
            // password and flags below are still read in that case.
            if (IsDistributor(Role))
            {
                if (!string.IsNullOrWhiteSpace((string)Session["ISO"]))
                    ISO = (string)Session["ISO"];
                else
                    Role = string.Empty;
            }
            else if (IsPartner(Role))
            {
                if (!string.IsNullOrWhiteSpace((string)Session["Partner"]) && !string.IsNullOrWhiteSpace((string)Session["ISO"]))
                {
                    Partner = (string)Session["Partner"];
                    ISO = (string)Session["ISO"];
                }
                else
                    Role = string.Empty;
            }
            // The password comes from Roles.xml for the role, after any clearing above, and not
            // from a per-user record.
            Password = GetRolePassword(Server, Role);
            // These two session entries are unboxed with a cast, so whenever Role is set they must
            // hold bool values; a missing entry is null and the cast throws.
            ManageCustomerCode = (bool)Session["CustomerCode"];
            UsersManagement = (bool)Session["UsersManagement"];

            return Role;

        }
        else
            return string.Empty;
    }

    /// <summary>
    /// Restituisce la password per il ruolo richiesto
    /// </summary>
    public static string GetRolePassword(HttpServerUtility Server, string Role)
    {
        // Roles.xml is loaded from the site's App_Data folder on every call; nothing is cached
        // between calls.
        XmlDocument xdRoles = new XmlDocument();

        xdRoles.Load(Server.MapPath("~") + @"\App_Data\Roles.xml");
        // The role is placed inside a single-quoted XPath literal, so a quote in the name would
        // end the literal early; such a role gets an empty password and the query is not run.
        if (Role != null && Role.Contains("'"))
            return "";
        // Only the first Role element with a matching Name attribute is used; no match, or a match
        // without a Password attribute, gives an empty string.
        XmlNode xnRole = xdRoles.SelectSingleNode(@"/Roles/Role[@Name='" + Role + "']");
        if (xnRole != null && xnRole.Attributes["Password"] != null)
        {
            return xnRole.Attributes["Password"].Value;
        }
        else
            return "";
    }

    /// <summary>
    /// The form in which Users.xml keeps a user's password: PBKDF2$salt$hash (PBKDF2 with SHA-256, salt and hash in base 64).
    /// </summary>
    public static string HashPassword(string Password)
    {
        // A fresh 16-byte salt on each call means hashing the same password twice gives two
        // different strings, and IsPassword recovers the salt from the stored text. Base 64 of 16
        // bytes is 24 characters and of the 32-byte hash 44 characters; base 64 never uses the
        // dollar sign, so the result splits into exactly three parts.
        byte[] Salt = new byte[16];
        using (RandomNumberGenerator Random = RandomNumberGenerator.Create())
            Random.GetBytes(Salt);
        return "PBKDF2$" + Convert.ToBase64String(Salt) + "$" + PasswordHash(Password, Salt);
    }

    /// <summary>
    /// Whether Password is the user's password that Users.xml keeps as Stored: hashed by HashPassword, or plain as older files hold it.
    /// </summary>
    public static bool IsPassword(string Stored, string Password)
    {
        // Text that does not split into three parts headed PBKDF2 is compared with the password as
        // plain text using ordinal equality. Otherwise the salt is decoded from the middle part,
        // the password is hashed again with that salt, and the result is compared with the last
        // part.
        string[] Parts = Stored.Split('$');
        if (Parts.Length != 3 || Parts[0] != "PBKDF2")
            return Stored == Password;
        return PasswordHash(Password, Convert.FromBase64String(Parts[1])) == Parts[2];
    }

    private static string PasswordHash(string Password, byte[] Salt)
    {
        // PBKDF2 with SHA-256 and 10000 iterations, taking 32 bytes. HashPassword and IsPassword
        // both go through here, so the iteration count and output length always agree; changing
        // either one makes every hash stored before the change fail to match.
        using (Rfc2898DeriveBytes Hash = new Rfc2898DeriveBytes(Password, Salt, 10000, HashAlgorithmName.SHA256))
            return Convert.ToBase64String(Hash.GetBytes(32));
    }

    /// <summary>
    /// Restituisce il path in cui sono conservati gli ultimi ordini non confermati e non cancellati relativi all'utente selezionato.
    /// Se path non esistenti viene creata in automatico la gerarchia principale.
    /// </summary>
    /// <param name="Session">Oggetto Session.</param>
    /// <param name="Server">Oggetto Server.</param>
    /// <param name="bRoot">bRoot = false per path relativo all'utente, bRoot = true per path principale.</param>
    /// <returns>Path richiesto.</returns>
    public static string GetPendingPath(System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, bool bRoot = false)
    {
        string Partner;
        string ISO;
        // GetRole supplies the partner and ISO that pick the user's subfolder; for a role GetRole
        // cleared, RelativePath is empty and only the root folder is returned.
        string RelativePath = GetRole(Session, Server, out Partner, out ISO);
        string FinalPath = string.Empty;

        // When the PendingFolderRepository setting is set, it replaces the site's App_Data folder
        // as the base. In both cases a trailing backslash is ensured before Pending is appended,
        // so a setting with or without one gives the same path.
        if (!string.IsNullOrWhiteSpace(System.Web.Configuration.WebConfigurationManager.AppSettings["PendingFolderRepository"]))
        {
            FinalPath = System.Web.Configuration.WebConfigurationManager.AppSettings["PendingFolderRepository"];
        }
        else
        {
            FinalPath = Server.MapPath("~") + @"\App_Data\";
        }

        if (!FinalPath.EndsWith(@"\"))
            FinalPath += @"\";

        // The Pending folder is created on demand, so the first call on a new server makes it. The
        // returned path has no trailing backslash, which is why callers append one before a file
        // name.
        FinalPath += @"Pending";
        if (!Directory.Exists(FinalPath))
            Directory.CreateDirectory(FinalPath);

        // Example: a partner with ISO IT and partner P1 gets <base>\Pending\IT\P1, a distributor
        // with ISO IT gets <base>\Pending\IT, and any other role or a bRoot call gets
        // <base>\Pending. Each missing level is created. AddPendingOrders searches from the root
        // through all subfolders, so files saved by every user are within its reach, and its file
        // mask then narrows the hits.
        if (!bRoot)
        {
            if (IsDistributor(RelativePath) || IsPartner(RelativePath))
            {
                if (!string.IsNullOrWhiteSpace(ISO))
                {
                    FinalPath += @"\" + ISO;
                    if (!Directory.Exists(FinalPath))
                        Directory.CreateDirectory(FinalPath);

                    if (IsPartner(RelativePath) && !string.IsNullOrWhiteSpace(Partner))
                    {
                        FinalPath += @"\" + Partner;
                        if (!Directory.Exists(FinalPath))
                            Directory.CreateDirectory(FinalPath);
                    }
                }
            }
        }
        return FinalPath;
    }

    /// <summary>
    /// Restituisce il path in cui sono conservati gli ordini confermati.
    /// </summary>
    /// <param name="Server">Oggetto Server.</param>
    /// <param name="OrderFolder">Path di dettaglio.</param>
    /// <returns>Path richiesto.</returns>
    public static string GetConfirmedPath(HttpServerUtility Server, string OrderFolder)
    {
        string FinalPath = string.Empty;

        // Same layout as GetPendingPath, using the ConfirmedFolderRepository setting and a
        // Confirmed folder, but with no role-based levels.
        if (!string.IsNullOrWhiteSpace(System.Web.Configuration.WebConfigurationManager.AppSettings["ConfirmedFolderRepository"]))
        {
            FinalPath = System.Web.Configuration.WebConfigurationManager.AppSettings["ConfirmedFolderRepository"];
        }
        else
        {
            FinalPath = Server.MapPath("~") + @"\App_Data\";
        }

        if (!FinalPath.EndsWith(@"\"))
            FinalPath += @"\";

        FinalPath += @"Confirmed";
        if (!Directory.Exists(FinalPath))
            Directory.CreateDirectory(FinalPath);

        // A non-blank OrderFolder adds one more level, which is also created on demand; a blank
        // one returns the Confirmed folder itself.
        if (!string.IsNullOrWhiteSpace(OrderFolder))
        {
            FinalPath += @"\" + OrderFolder;
            if (!Directory.Exists(FinalPath))
                Directory.CreateDirectory(FinalPath);
        }

        return FinalPath;
    }

    /// <summary>
    /// Restituisce il path in cui sono conservati gli allegati.
    /// </summary>
    /// <param name="Server">Oggetto Server.</param>
    /// <param name="OrderFolder">Path di dettaglio.</param>
    /// <returns>Path richiesto.</returns>
    public static string GetAttachmentsPath(HttpServerUtility Server, string OrderFolder)
    {
        string FinalPath = string.Empty;

        // Mirrors GetConfirmedPath with the AttachmentsFolderRepository setting and an Attachments
        // folder. Because every level is created here, the result can be used directly as a copy
        // target by CopyNotes, where File.Copy needs the folder to exist already.
        if (!string.IsNullOrWhiteSpace(System.Web.Configuration.WebConfigurationManager.AppSettings["AttachmentsFolderRepository"]))
        {
            FinalPath = System.Web.Configuration.WebConfigurationManager.AppSettings["AttachmentsFolderRepository"];
        }
        else
        {
            FinalPath = Server.MapPath("~") + @"\App_Data\";
        }

        if (!FinalPath.EndsWith(@"\"))
            FinalPath += @"\";

        FinalPath += @"Attachments";
        if (!Directory.Exists(FinalPath))
            Directory.CreateDirectory(FinalPath);

        if (!string.IsNullOrWhiteSpace(OrderFolder))
        {
            FinalPath += @"\" + OrderFolder;
            if (!Directory.Exists(FinalPath))
                Directory.CreateDirectory(FinalPath);
        }

        return FinalPath;
    }

    public static XmlDocument GetData(System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, string Report, NameValueCollection Parameters, out int LoginManagerResult, out int TaskBuilderPort, string SaveXMLPath = null)
    {
        bool ManageCustomerCode;
        bool UsersManagement;
        string Password;
        string Partner;
        string ISO;
        // The password passed on is the role password that GetRole looks up in Roles.xml, so the
        // remote login uses the role name as its user name together with that password.
        string Role = GetRole(Session, Server, out Password, out Partner, out ISO, out ManageCustomerCode, out UsersManagement);
        return GetData(Role, Password, ISO, Partner, Report, Parameters, out LoginManagerResult, out TaskBuilderPort, SaveXMLPath);
    }

    public static XmlDocument GetData(string Role, string Password, string ISO, string Partner, string Report, NameValueCollection Parameters, out int LoginManagerResult, out int TaskBuilderPort, string SaveXMLPath = null)
    {
        XmlDocument xdOut;
        string URLTBServices;
        string AuthenticationToken;
        string AccessPwd = "QR_LicencesWS";
        // Company comes from the application settings and is sent with every login, along with the
        // fixed access password above.
        string Company = System.Web.Configuration.WebConfigurationManager.AppSettings["MagoNetCompany"];

        LoginManager.AlrorelLoginManagerSoapClient lmClient = new LoginManager.AlrorelLoginManagerSoapClient();
        // Role and Company are passed by ref, so the login service can rewrite them, and the
        // values after this call are the ones placed in the report parameters. Only a result of 0
        // lets the method go on; any other value reaches the caller through LoginManagerResult and
        // the method returns null.
        LoginManagerResult = lmClient.LoginCompact(ref Role, ref Company, out AuthenticationToken, Password, AccessPwd, true);
        TaskBuilderPort = 0;
        if (LoginManagerResult == 0)
        {
            TbServices.TbServicesSoapClient tbSrvClient = new TbServices.TbServicesSoapClient();
            // CreateTB returns a port. A port of 0 or less stops the call here: the login is
            // closed with LogOff and null is returned, with TaskBuilderPort holding that value.
            TaskBuilderPort = tbSrvClient.CreateTB(AuthenticationToken, DateTime.Now, true, out URLTBServices);
            if (TaskBuilderPort > 0)
            {
                string ParamValues;
                // The request is a UTF-16 XML document whose root element and inner parameter
                // element are both named after Report, in that report's own namespace. Role,
                // Partner and ISO are always sent as AskUserName, AskPartner and AskISO inside
                // Group1. Example: Report X with Parameters {A=1} adds <maxs:A>1</maxs:A> right
                // after AskISO.
                ParamValues = @"<?xml version=""1.0"" encoding=""utf-16""?><maxs:" + Report + " tbNamespace=\"Report.QR.QR_Licences." + Report + "\" xmlns:maxs=\"http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/" + Report + ".xsd\"><maxs:Parameters><maxs:" + Report
                        + "><maxs:Group1><maxs:AskUserName>" + Role + "</maxs:AskUserName><maxs:AskPartner>" + Partner + "</maxs:AskPartner><maxs:AskISO>" + ISO + "</maxs:AskISO>";
                // Each extra parameter becomes an element named after its key, in collection
                // order. Only the value is escaped, so characters such as < or & in a value do not
                // break the document; each key must already be a valid element name.
                if (Parameters != null)
                    for (int i = 0; i < Parameters.Count; i++)
                        ParamValues += "<maxs:" + Parameters.GetKey(i) + ">" + System.Security.SecurityElement.Escape(Parameters[i]) + "</maxs:" + Parameters.GetKey(i) + ">";
                ParamValues += "</maxs:Group1></maxs:" + Report + "></maxs:Parameters></maxs:" + Report + ">";

                // Loading the text checks that it is well-formed XML before it is sent; InnerXml
                // then gives the serialized request passed to the report service.
                xdOut = new XmlDocument();
                xdOut.LoadXml(ParamValues);

                EasyLook.EasyLookServiceSoapClient elClient = new EasyLook.EasyLookServiceSoapClient();

                try
                {
                    // The report comes back as an array of strings. These are joined with line
                    // breaks and parsed into the same xdOut, so on success the document holds the
                    // report data in place of the request.
                    EasyLook.ArrayOfString result = elClient.XmlExecuteReport(AuthenticationToken, xdOut.InnerXml, DateTime.Now, "AllUsers", false);

                    string strResult = "";
                    foreach (string str in result)
                    {
                        strResult += str + Environment.NewLine;
                    }

                    xdOut.LoadXml(strResult);
                }
                finally
                {
                    // The finally block runs CloseTB and LogOff even when the report call or the
                    // parsing throws; any exception still reaches the caller.
                    tbSrvClient.CloseTB(AuthenticationToken);
                    lmClient.LogOff(AuthenticationToken);
                }

                // The result is saved to SaveXMLPath only when a path is given, and only after the
                // services have been closed.
                if (SaveXMLPath != null)
                    xdOut.Save(SaveXMLPath);

                return xdOut;
            }
            else
                lmClient.LogOff(AuthenticationToken);
        }

        // Reached when the login fails or no usable port is returned. The two cases differ in the
        // outputs: a nonzero login result with port 0, or a login result of 0 with a port of 0 or
        // less.
        return null;
    }

    public static byte[] GetPDF(System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, string Report, NameValueCollection Parameters, out int LoginManagerResult, out int TaskBuilderPort)
    {
        bool ManageCustomerCode;
        bool UsersManagement;
        string Password;
        string Partner;
        string ISO;
        string Role = GetRole(Session, Server, out Password, out Partner, out ISO, out ManageCustomerCode, out UsersManagement);
        // Same credential lookup from the session as the matching GetData overload.
        return GetPDF(Role, Password, ISO, Partner, Report, Parameters, out LoginManagerResult, out TaskBuilderPort);
    }

    public static byte[] GetPDF(string Role, string Password, string ISO, string Partner, string Report, NameValueCollection Parameters, out int LoginManagerResult, out int TaskBuilderPort)
    {
        string URLTBServices;
        string AuthenticationToken;
        string AccessPwd = "QR_LicencesWS";
        string Company = System.Web.Configuration.WebConfigurationManager.AppSettings["MagoNetCompany"];

        LoginManager.AlrorelLoginManagerSoapClient lmClient = new LoginManager.AlrorelLoginManagerSoapClient();
        LoginManagerResult = lmClient.LoginCompact(ref Role, ref Company, out AuthenticationToken, Password, AccessPwd, true);
        TaskBuilderPort = 0;
        if (LoginManagerResult == 0)
        {
            TbServices.TbServicesSoapClient tbSrvClient = new TbServices.TbServicesSoapClient();
            TaskBuilderPort = tbSrvClient.CreateTB(AuthenticationToken, DateTime.Now, true, out URLTBServices);
            if (TaskBuilderPort > 0)
            {
                string ParamValues;
                // Builds the same request as GetData, with the same escaping of parameter values;
                // the difference is that the service returns the PDF bytes directly instead of XML
                // text.
                ParamValues = @"<?xml version=""1.0"" encoding=""utf-16""?><maxs:" + Report + " tbNamespace=\"Report.QR.QR_Licences." + Report + "\" xmlns:maxs=\"http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/" + Report + ".xsd\"><maxs:Parameters><maxs:" + Report
                        + "><maxs:Group1><maxs:AskUserName>" + Role + "</maxs:AskUserName><maxs:AskPartner>" + Partner + "</maxs:AskPartner><maxs:AskISO>" + ISO + "</maxs:AskISO>";
                if (Parameters != null)
                    for (int i = 0; i < Parameters.Count; i++)
                        ParamValues += "<maxs:" + Parameters.GetKey(i) + ">" + System.Security.SecurityElement.Escape(Parameters[i]) + "</maxs:" + Parameters.GetKey(i) + ">";
                ParamValues += "</maxs:Group1></maxs:" + Report + "></maxs:Parameters></maxs:" + Report + ">";

                XmlDocument xdOut = new XmlDocument();
                xdOut.LoadXml(ParamValues);

                string xml64 = "";
                
                EasyLook.EasyLookServiceSoapClient elClient = new EasyLook.EasyLookServiceSoapClient();
                
                try
                {
                    // Returning from inside try still runs the finally block, so the instance is
                    // closed and the login is ended after the bytes arrive.
                    return elClient.PdfExecuteReport(AuthenticationToken, xdOut.InnerXml, DateTime.Now, "AllUsers", false, ref xml64);
                }
                finally
                {
                    tbSrvClient.CloseTB(AuthenticationToken);
                    lmClient.LogOff(AuthenticationToken);
                }
            }
            else
                lmClient.LogOff(AuthenticationToken);
        }

        return null;
    }

    public static XmlNode AddPendingOrders(XmlNode xmlLicenceIn, System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, string ReqPendingOrder, ref bool SubCustomerAsCustomer, out DateTime? PendingOrd, ref bool ShowPendingOrd, out DateTime? PendingSubOrd, ref bool ShowPendingSubOrd, ref LicenceEditModes LicenceEditMode)
    {
        SubCustomerAsCustomer = false;
        // The caller's node is cloned, so the tooltip attributes and the swapped values below
        // change only the returned copy. Code, and later Sub, must exist on it, or reading their
        // Value throws.
        XmlNode xnLicenceOut = xmlLicenceIn.Clone();
        PendingOrd = null;
        PendingSubOrd = null;
        // LicenceEditModeIn holds the mode a reopened order resolves to. The caller's
        // LicenceEditMode changes only at the end, and only when it was ReopenOrder on entry.
        LicenceEditModes LicenceEditModeIn = LicenceEditMode;

         string Code = xnLicenceOut.Attributes["Code"].Value;

        string Partner;
        string ISO;
        string Role = GetRole(Session, Server, out Partner, out ISO);

        // Searches start at the root pending folder, not the user's subfolder, and cover all
        // subfolders; the role-based mask below is what limits the hits.
        string FolderPath = GetPendingPath(Session, Server, true) + @"\";
        string OrderFile = "";
        string PendingFileMask;
        // An explicit order path is used when the file exists and its path contains \LicOrd, the
        // name prefix SaveLicenceOrder writes. The folder search runs only when no such path
        // applies and the mode is None, so a reopen with a bad path loads nothing.
        if (!string.IsNullOrWhiteSpace(ReqPendingOrder) && File.Exists(ReqPendingOrder) && ReqPendingOrder.Contains(@"\LicOrd"))
        {
            OrderFile = ReqPendingOrder;
            ShowPendingOrd = true;
            // Reopening a licence order becomes NewLicence when the licence Code is NEW, the code
            // SaveLicenceOrder gives a licence that does not exist yet, and EditLicence otherwise.
            if (LicenceEditModeIn == LicenceEditModes.ReopenOrder)
            {
                if (Code == "NEW")
                    LicenceEditModeIn = LicenceEditModes.NewLicence;
                else
                    LicenceEditModeIn = LicenceEditModes.EditLicence;
            }
        }
        else if (LicenceEditMode == LicenceEditModes.None)
        {
            // The mask is LicOrd, fourteen ? wildcards for the timestamp digits, an underscore,
            // then the encoded code, §, partner, §, ISO and .xml. A partner matches only its own
            // partner and ISO, a distributor any partner within its ISO, and other roles any of
            // both through the * wildcards. Encoding each piece separately gives the same text the
            // Save methods get by encoding the pieces together, because UrlEncode works one
            // character at a time.
            PendingFileMask = "LicOrd??????????????_" + HttpUtility.UrlEncode(Code) + HttpUtility.UrlEncode("§") + ((IsPartner(Role)) ? HttpUtility.UrlEncode(Partner) : "*") + HttpUtility.UrlEncode("§") + ((IsPartner(Role) || IsDistributor(Role)) ? HttpUtility.UrlEncode(ISO) : "*") + ".xml";
            string[] Files = Directory.GetFiles(FolderPath, PendingFileMask, SearchOption.AllDirectories);
            if (Files.Length > 0)
                //prendo l'ultimo
                OrderFile = Files[0];
            // The newest file wins. Names are compared from the last backslash on, so the folder
            // does not count; because every candidate shares the same prefix followed by
            // yyyyMMddHHmmss digits, a greater name means a later timestamp.
            for (int i = 1; i < Files.Length; i++)
            {
                if (string.Compare(Files[i].Substring(Files[i].LastIndexOf(@"\")), OrderFile.Substring(OrderFile.LastIndexOf(@"\"))) > 0)
                    OrderFile = Files[i];
            }//for
        }
        XmlDocument xdLicenceOrderFromFile = null;
        if (!string.IsNullOrWhiteSpace(OrderFile))
        {
            xdLicenceOrderFromFile = new XmlDocument();
            xdLicenceOrderFromFile.Load(OrderFile);

            // Only the first child of the root, the order row, is read for the flag. The flag was
            // reset to false at the start, and |= lets either pending file turn it on.
            if (xdLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes["SubCustomerAsCustomer"] != null)
                SubCustomerAsCustomer |= (xdLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes["SubCustomerAsCustomer"]).Value.ToLower() == "true";

            OrderFile = Path.GetFileNameWithoutExtension(OrderFile);
            // The name without extension is LicOrd followed by the fourteen timestamp digits, so
            // characters 6–9 are the year, 10–11 the month, 12–13 the day and 14–19 the hour,
            // minute and second. A name LicOrdYYYYMMDDhhmmss_... becomes YYYY-MM-DDThh:mm:ss for
            // parsing; a name that does not parse gives the current time instead.
            OrderFile = OrderFile.Substring(6, 4) + "-" + OrderFile.Substring(10, 2) + "-" + OrderFile.Substring(12, 2) + "T" + OrderFile.Substring(14, 2) + ":" + OrderFile.Substring(16, 2) + ":" + OrderFile.Substring(18, 2);
            DateTime date;
            if (!DateTime.TryParse(OrderFile, out date))
                PendingOrd = DateTime.Now;
            else
                PendingOrd = date;
        }//if

        // Sub must also exist on the node; it names the sub-licence and is joined with Code in
        // SubOrd file names.
        string Sub = xnLicenceOut.Attributes["Sub"].Value;

        OrderFile = "";
        // Sub-licence values come from an explicit SubOrd file, or from a LicOrd file for a new
        // licence, because AddLicenceOrder writes the new sub-licence's attributes into that same
        // row; in that case both blocks load the same file.
        if (!string.IsNullOrWhiteSpace(ReqPendingOrder) && File.Exists(ReqPendingOrder) &&
            (ReqPendingOrder.Contains(@"\SubOrd") || ((ReqPendingOrder.Contains(@"\LicOrd")) && Code == "NEW")))
        {
            OrderFile = ReqPendingOrder;
            ShowPendingSubOrd = true;
            // A LicOrd file already moved LicenceEditModeIn away from ReopenOrder in the block
            // above, so this resolution to NewSubLicence (Sub is NEW) or EditSubLicence takes
            // effect only for a SubOrd file.
            if (LicenceEditModeIn == LicenceEditModes.ReopenOrder)
            {
                if (Sub == "NEW")
                    LicenceEditModeIn = LicenceEditModes.NewSubLicence;
                else
                    LicenceEditModeIn = LicenceEditModes.EditSubLicence;
            }
        }
        else if (LicenceEditMode == LicenceEditModes.None)
        {
            // Same search as for LicOrd, with code and sub-licence joined by an underscore before
            // encoding, matching the SubOrd names that SaveSubLicenceOrder writes.
            PendingFileMask = "SubOrd??????????????_" + HttpUtility.UrlEncode(Code + "_" + Sub) + HttpUtility.UrlEncode("§") + ((IsPartner(Role)) ? HttpUtility.UrlEncode(Partner) : "*") + HttpUtility.UrlEncode("§") + ((IsPartner(Role) || IsDistributor(Role)) ? HttpUtility.UrlEncode(ISO) : "*") + ".xml";
            string[] Files = Directory.GetFiles(FolderPath, PendingFileMask, SearchOption.AllDirectories);
            if (Files.Length > 0)
                //prendo l'ultimo
                OrderFile = Files[0];
            for (int i = 1; i < Files.Length; i++)
            {
                if (string.Compare(Files[i].Substring(Files[i].LastIndexOf(@"\")), OrderFile.Substring(OrderFile.LastIndexOf(@"\"))) > 0)
                    OrderFile = Files[i];
            }//for
        }
        XmlDocument xdSubLicenceOrderFromFile = null;
        if (!string.IsNullOrWhiteSpace(OrderFile))
        {
            xdSubLicenceOrderFromFile = new XmlDocument();
            xdSubLicenceOrderFromFile.Load(OrderFile);

            if (xdSubLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes["SubCustomerAsCustomer"] != null)
                SubCustomerAsCustomer |= (xdSubLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes["SubCustomerAsCustomer"]).Value.ToLower() == "true";

            OrderFile = Path.GetFileNameWithoutExtension(OrderFile);
            // SubOrd is six characters long like LicOrd, so the same offsets pick out the
            // timestamp.
            OrderFile = OrderFile.Substring(6, 4) + "-" + OrderFile.Substring(10, 2) + "-" + OrderFile.Substring(12, 2) + "T" + OrderFile.Substring(14, 2) + ":" + OrderFile.Substring(16, 2) + ":" + OrderFile.Substring(18, 2);
            DateTime date;
            if (!DateTime.TryParse(OrderFile, out date))
                PendingSubOrd = DateTime.Now;
            else
                PendingSubOrd = date;
        }//if

        // Attributes.Count is read again on each pass while tooltip attributes are appended to the
        // same node. The _ToolTip exclusion skips those new attributes when the loop reaches them,
        // so only the original ones get a tooltip; Code, Sub and the Info_ and SubInfo_ attributes
        // get none.
        for (int i = 0; i < xnLicenceOut.Attributes.Count; i++)
        {
            if (xnLicenceOut.Attributes[i].Name != "Code" && xnLicenceOut.Attributes[i].Name != "Sub" && !xnLicenceOut.Attributes[i].Name.EndsWith("_ToolTip") && !xnLicenceOut.Attributes[i].Name.StartsWith("Info_") && !xnLicenceOut.Attributes[i].Name.StartsWith("SubInfo_"))
            {
                //Aggiungo i tooltip
                XmlAttribute xmlAttr = xnLicenceOut.OwnerDocument.CreateAttribute(xnLicenceOut.Attributes[i].Name + "_ToolTip");
                xmlAttr.Value = "";
                // Names starting with Sub, such as the SubCustomer fields, take their pending
                // value from the sub-licence file, and all other names from the licence file; a
                // missing file or attribute leaves the tooltip empty.
                if (xnLicenceOut.Attributes[i].Name.StartsWith("Sub") && xdSubLicenceOrderFromFile != null && xdSubLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes[xnLicenceOut.Attributes[i].Name] != null)
                    xmlAttr.Value = xdSubLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes[xnLicenceOut.Attributes[i].Name].Value;
                else if (!xnLicenceOut.Attributes[i].Name.StartsWith("Sub") && xdLicenceOrderFromFile != null && xdLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes[xnLicenceOut.Attributes[i].Name] != null)
                    xmlAttr.Value = xdLicenceOrderFromFile.DocumentElement.ChildNodes[0].Attributes[xnLicenceOut.Attributes[i].Name].Value;
                xnLicenceOut.Attributes.Append(xmlAttr);

                //Trasferisco i dati confermati nei tooltip
                if (xnLicenceOut.Attributes[i].Name.StartsWith("Sub") && ShowPendingSubOrd != false)
                {
                    string a = xmlAttr.Value;
                    xmlAttr.Value = xnLicenceOut.Attributes[i].Value;
                    xnLicenceOut.Attributes[i].Value = a;
                }
                else if (!xnLicenceOut.Attributes[i].Name.StartsWith("Sub") && ShowPendingOrd == true)
                {
                    string a = xmlAttr.Value;
                    xmlAttr.Value = xnLicenceOut.Attributes[i].Value;
                    xnLicenceOut.Attributes[i].Value = a;
                }
            }
        }

        //Ok lette le pending le metto come rop (tanto richiamo la data) e risetto le modalità a quelle iniziali
        if (LicenceEditMode == LicenceEditModes.ReopenOrder)
        {
            ShowPendingOrd = false;
            PendingOrd = null;
            ShowPendingSubOrd = false;
            PendingSubOrd = null;
            LicenceEditMode = LicenceEditModeIn;
        }

        return xnLicenceOut;
    }

    public static XmlDocument AddPendingItemsOrders(string Licence, string SubLicence, XmlDocument xmlLicenceItemsIn, System.Web.SessionState.HttpSessionState Session, HttpServerUtility Server, string ReqPendingOrder, out DateTime? PendingItemOrd, ref LicenceEditModes LicenceEditMode)
    {
        // Reloading the caller's document from its OuterXml gives an independent copy, so the _New
        // attributes added below leave xmlLicenceItemsIn unchanged.
        XmlDocument xdLicenceItemsIn = new XmlDocument();
        xdLicenceItemsIn.LoadXml(xmlLicenceItemsIn.OuterXml);
        PendingItemOrd = null;
        LicenceEditModes LicenceEditModeIn = LicenceEditMode;

        string Partner;
        string ISO;
        string Role = GetRole(Session, Server, out Partner, out ISO);

        string OrderFile = "";
        // An explicit file is accepted when it is an item order, a SubOrd file while SubLicence is
        // blank, or a LicOrd file while Licence is blank, because files for a new licence or
        // sub-licence carry item rows after their order row. Reopening any of them resolves to
        // UpgradeLicenceItems.
        if (!string.IsNullOrWhiteSpace(ReqPendingOrder) && File.Exists(ReqPendingOrder) &&
            (ReqPendingOrder.Contains(@"\ItmOrd") || (ReqPendingOrder.Contains(@"\SubOrd") && string.IsNullOrWhiteSpace(SubLicence)) || (ReqPendingOrder.Contains(@"\LicOrd") && string.IsNullOrWhiteSpace(Licence))))
        {
            OrderFile = ReqPendingOrder;
            if (LicenceEditModeIn == LicenceEditModes.ReopenOrder)
                LicenceEditModeIn = LicenceEditModes.UpgradeLicenceItems;
        }
        else if (LicenceEditMode == LicenceEditModes.None)
        {
            // The mask matches ItmOrd files for Licence and SubLicence joined by an underscore,
            // narrowed by role as in AddPendingOrders; the name that compares greatest is the
            // newest.
            string FolderPath = GetPendingPath(Session, Server, true) + @"\";
            string PendingFileMask = "ItmOrd??????????????_" + HttpUtility.UrlEncode(Licence + "_" + SubLicence) + HttpUtility.UrlEncode("§") + ((IsPartner(Role)) ? HttpUtility.UrlEncode(Partner) : "*") + HttpUtility.UrlEncode("§") + ((IsPartner(Role) || IsDistributor(Role)) ? HttpUtility.UrlEncode(ISO) : "*") + ".xml";
            string[] Files = Directory.GetFiles(FolderPath, PendingFileMask, SearchOption.AllDirectories);
            if (Files.Length > 0)
                //prendo l'ultimo
                OrderFile = Files[0];
            for (int i = 1; i < Files.Length; i++)
            {
                if (string.Compare(Files[i].Substring(Files[i].LastIndexOf(@"\")), OrderFile.Substring(OrderFile.LastIndexOf(@"\"))) > 0)
                    OrderFile = Files[i];
            }//for
        }
        XmlDocument xdItemTableOrderFromFile = null; 
        if (!string.IsNullOrWhiteSpace(OrderFile))
        {
            xdItemTableOrderFromFile = new XmlDocument();
            xdItemTableOrderFromFile.Load(OrderFile);

            OrderFile = Path.GetFileNameWithoutExtension(OrderFile);
            // ItmOrd is also six characters long, so the same offsets give the timestamp.
            OrderFile = OrderFile.Substring(6, 4) + "-" + OrderFile.Substring(10, 2) + "-" + OrderFile.Substring(12, 2) + "T" + OrderFile.Substring(14, 2) + ":" + OrderFile.Substring(16, 2) + ":" + OrderFile.Substring(18, 2);
            DateTime date;
            if (!DateTime.TryParse(OrderFile, out date))
                PendingItemOrd = DateTime.Now;
            else
                PendingItemOrd = date;            
        }//if

        for (int i = 0; i < xdLicenceItemsIn.DocumentElement.ChildNodes.Count; i++)
        {
            XmlNode xnItem = xdLicenceItemsIn.DocumentElement.ChildNodes[i];
            string Item = xnItem.Attributes["Item"].Value;
            string Expiry = xnItem.Attributes["Expiry"].Value;
            XmlNode xnItemOrdered = null;
            // The first order row whose Item and Expiry text both equal the item's is used. Rows
            // lacking these attributes, such as the order row at the head of a LicOrd or SubOrd
            // file, are passed over. Expiry is compared as text, so it matches only when both
            // sides use the same form, such as the yyyy-MM-dd that AddItemOrder writes.
            if (xdItemTableOrderFromFile != null)
                //Cerco qualche riga che sia uguale come codice ed uguale come data di scadenza
                for (int j = 0; j < xdItemTableOrderFromFile.DocumentElement.ChildNodes.Count && xnItemOrdered == null; j++)
                {
                    xnItemOrdered = xdItemTableOrderFromFile.DocumentElement.ChildNodes[j];
                    if (xnItemOrdered.Attributes["Item"] == null || xnItemOrdered.Attributes["Item"].Value != Item || xnItemOrdered.Attributes["Expiry"] == null || xnItemOrdered.Attributes["Expiry"].Value != Expiry)
                        xnItemOrdered = null;
                }//for

            //Aggiungo i campi di quello che era stato ordinato, se not null, o metto zero
            for (int j = 0; j < xnItem.Attributes.Count; j++)
                if (xnItem.Attributes[j].Name == "ActQty" || xnItem.Attributes[j].Name == "FreeQty" || xnItem.Attributes[j].Name == "DemoQty")
                {
                    // Only ActQty, FreeQty and DemoQty present on the item row get a companion
                    // with the _New suffix. The appended names end in _New, so the loop over the
                    // growing attribute list never matches them again. An item missing from the
                    // order, or a quantity the order did not set, gets 0.0; an order row with
                    // ActQty 3 and no FreeQty gives ActQty_New 3 and FreeQty_New 0.0.
                    XmlAttribute xmlAttrs = xnItem.OwnerDocument.CreateAttribute(xnItem.Attributes[j].Name + "_New");
                    //Default non acquistato
                    xmlAttrs.Value = "0.0";
                    if (xnItemOrdered != null && xnItemOrdered.Attributes[xnItem.Attributes[j].Name] != null)
                        //Era stata ordinata... prendo il dato precedente
                        xmlAttrs.Value = xnItemOrdered.Attributes[xnItem.Attributes[j].Name].Value;
                    xnItem.Attributes.Append(xmlAttrs);
                }
        }//for

        // As in AddPendingOrders, a reopened order keeps its quantities in the _New attributes,
        // but the pending date is cleared and the caller gets the resolved mode.
        if (LicenceEditMode == LicenceEditModes.ReopenOrder)
        {
            PendingItemOrd = null;
            LicenceEditMode = LicenceEditModeIn;
        }

        return xdLicenceItemsIn;             
    }

    #region gesistione notes

    /// <summary>
    /// Rebuilds the notes of an existing order file into xmlTable, so they survive when a Save
    /// method overwrites that file with a freshly built document. Every row carrying a Note or
    /// Attach attribute counts as a note row, whatever its namespace. The file must exist and hold
    /// well-formed XML, or Load throws.
    /// </summary>
    public static void LoadNotesFromFile(XmlElement xmlTable, string OrderFile, string Login)
    {
        XmlDocument xdOrder = new XmlDocument();
        xdOrder.Load(OrderFile);

        {
            string Note;
            string AttachFile;
            string NoteLogin;
            DateTime NoteTimeStamp;
            for (int i = 0; i < xdOrder.DocumentElement.ChildNodes.Count; i++)
            {
                XmlNode xnItem = xdOrder.DocumentElement.ChildNodes[i];
                if (xnItem.Attributes["Attach"] != null || xnItem.Attributes["Note"] != null)
                {
                    if (xnItem.Attributes["Note"] != null)
                        Note = (xnItem.Attributes["Note"].Value);
                    else
                        Note = string.Empty;
                    if (xnItem.Attributes["Attach"] != null)
                        AttachFile = (xnItem.Attributes["Attach"].Value);
                    else
                        AttachFile = string.Empty;
                    // A note without a login takes the given login, and one without a timestamp
                    // takes the current time. A stored timestamp is parsed with the invariant
                    // format, matching how AddNote writes it.
                    if(xnItem.Attributes["NoteLogin"] != null)
                        NoteLogin = (xnItem.Attributes["NoteLogin"].Value);
                    else
                        NoteLogin = Login;
                    if (xnItem.Attributes["NoteTimeStamp"] != null)
                        NoteTimeStamp = DateTime.Parse((xnItem.Attributes["NoteTimeStamp"].Value), System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    else
                        NoteTimeStamp = DateTime.Now;

                    bool bDummy;
                    // Rows go through AddNote again, so an attachment already present in xmlTable
                    // ends up with an empty Attach and keeps only its note; the out flag reporting
                    // this is ignored here.
                    AddNote(xmlTable, AttachFile, Note, NoteTimeStamp, NoteLogin, out bDummy);
                }//if
            }//for
        }
    }
    #endregion

    #region gestione auzione "conferma"

    public static bool SaveLicenceOrder(
        XmlNode xmlLicence,
        bool bNew,
        string OrderFile,
        System.Web.SessionState.HttpSessionState Session,
        HttpServerUtility Server,
        string Name,
        string Product,
        string Release,
        string Edition,
        string Database,
        bool Disabled,
        bool Demo,
        bool Embedded,
        bool Hosting,
        bool SaaS,
        bool Rental,
        string Partner,
        string PartnerCompany,
        string PartnerAddress,
        string PartnerZIP,
        string PartnerCity,
        string PartnerCounty,
        string PartnerISO,
        string PartnerEMail,
        string Category,
        string Customer,
        string CustomerCompany,
        string CustomerAddress,
        string CustomerZIP,
        string CustomerCity,
        string CustomerCounty,
        string CustomerISO,
        string CustomerEMail,
        bool SubCustomerAsCustomer,
        string SubCustomer,
        string SubCustomerCompany,
        string SubCustomerAddress,
        string SubCustomerZIP,
        string SubCustomerCity,
        string SubCustomerCounty,
        string SubCustomerISO,
        string SubCustomerEMail,
        string SubCustomerNotify,
        string SubCustomerNotifyName,
        string SubCustomerNotifyLastName,
        string SubCustomerNotifyAddress,
        string SubCustomerNotifyZIP,
        string SubCustomerNotifyCity,
        string SubCustomerNotifyCounty,
        string SubCustomerNotifyISO,
        string SubCustomerNotifyEMail,
        string SubCustomerTechnician,
        string SubCustomerTechnicianName,
        string SubCustomerTechnicianLastName,
        string SubCustomerTechnicianAddress,
        string SubCustomerTechnicianZIP,
        string SubCustomerTechnicianCity,
        string SubCustomerTechnicianCounty,
        string SubCustomerTechnicianISO,
        string SubCustomerTechnicianEMail,
    OrderedDictionary aItemsQty)
    {
        //XML per la generazione di File Pending
        //Schema in App_Data/webLicences.xsd
        XmlDocument xdFinal = new XmlDocument();
        // The pending file is a Table root holding one order Row. Item rows for a new licence and
        // note rows carried over from an existing file are appended to the same Table.
        xdFinal.AppendChild(xdFinal.CreateXmlDeclaration("1.0", "utf-8", null));
        XmlElement xmlTable = xdFinal.CreateElement("maxs", "Table", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicences.xsd");
        xdFinal.AppendChild(xmlTable);
        XmlElement xmlOrderRow = xdFinal.CreateElement("maxs", "Row", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicences.xsd");
        xmlTable.AppendChild(xmlOrderRow);
        // A new licence has no code yet and is saved as NEW, the value AddPendingOrders checks
        // when choosing NewLicence.
        string Code;
        if (!bNew)
            Code = xmlLicence.Attributes["Code"].Value;
        else
            Code = "NEW";
        // The session must hold a User entry, and its text becomes the Login on every row written.
        // xmlLicence is used for comparison only when bNew is false, so a new licence always
        // counts as changed.
        if (AddLicenceOrder(ref xmlOrderRow,
                    xmlLicence,
                    bNew,
                    Session["User"].ToString(),
                    Code,
                    Name,
                    Product,
                    Release,
                    Edition,
                    Database,
                    Disabled,
                    Demo,
                    Embedded,
                    Hosting,
                    SaaS,
                    Rental,
                    Partner,
                    PartnerCompany,
                    PartnerAddress,
                    PartnerZIP,
                    PartnerCity,
                    PartnerCounty,
                    PartnerISO,
                    PartnerEMail,
                    Category,
                    Customer,
                    CustomerCompany,
                    CustomerAddress,
                    CustomerZIP,
                    CustomerCity,
                    CustomerCounty,
                    CustomerISO,
                    CustomerEMail,
                    SubCustomerAsCustomer,
                    SubCustomer,
                    SubCustomerCompany,
                    SubCustomerAddress,
                    SubCustomerZIP,
                    SubCustomerCity,
                    SubCustomerCounty,
                    SubCustomerISO,
                    SubCustomerEMail,
                    SubCustomerNotify,
                    SubCustomerNotifyName,
                    SubCustomerNotifyLastName,
                    SubCustomerNotifyAddress,
                    SubCustomerNotifyZIP,
                    SubCustomerNotifyCity,
                    SubCustomerNotifyCounty,
                    SubCustomerNotifyISO,
                    SubCustomerNotifyEMail,
                    SubCustomerTechnician,
                    SubCustomerTechnicianName,
                    SubCustomerTechnicianLastName,
                    SubCustomerTechnicianAddress,
                    SubCustomerTechnicianZIP,
                    SubCustomerTechnicianCity,
                    SubCustomerTechnicianCounty,
                    SubCustomerTechnicianISO,
                    SubCustomerTechnicianEMail,
                    aItemsQty))
        {
            // A new file goes into the user's own pending subfolder. Its name is LicOrd, then the
            // invariant s-format time with -, T and : removed (fourteen digits, yyyyMMddHHmmss),
            // an underscore, and the URL-encoded code, partner and customer ISO joined by §. This
            // is the form the masks and substring offsets in AddPendingOrders expect.
            if (string.IsNullOrWhiteSpace(OrderFile))
            {
                OrderFile =
                    GetPendingPath(Session, Server) +
                    @"\LicOrd" +
                    DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace("T", "").Replace(":", "") +
                    "_" +
                    HttpUtility.UrlEncode(Code) + HttpUtility.UrlEncode("§" + Partner + "§" + CustomerISO) +
                    ".xml";
            }
            else
            {
                // Reusing an existing file keeps its name, and so its timestamp, and copies its
                // notes into the new document before the new content replaces the old.
                LoadNotesFromFile(xdFinal.DocumentElement, OrderFile, Session["User"].ToString());
            }

            xdFinal.Save(OrderFile);

            return true;
        }//if
        // False means no compared field differed, and no file was written or overwritten.
        return false;
    }

    /// <summary>
    /// Aggiunge le modifiche alla pending generale, aggiunge anche le modifiche per se (set di sotto licenza) e aggiunge (se nuovo), il set degli item.
    /// </summary>
    public static bool AddLicenceOrder(
        ref XmlElement xmlOrderRow,
        XmlNode xmlLicence,
        bool bNew,
        string Login,
        string Licence,
        string Name,
        string Product,
        string Release,
        string Edition,
        string Database,
        bool Disabled,
        bool Demo,
        bool Embedded,
        bool Hosting,
        bool SaaS,
        bool Rental,
        string Partner,
        string PartnerCompany,
        string PartnerAddress,
        string PartnerZIP,
        string PartnerCity,
        string PartnerCounty,
        string PartnerISO,
        string PartnerEMail,
        string Category,
        string Customer,
        string CustomerCompany,
        string CustomerAddress,
        string CustomerZIP,
        string CustomerCity,
        string CustomerCounty,
        string CustomerISO,
        string CustomerEMail,
        bool SubCustomerAsCustomer,
        string SubCustomer,
        string SubCustomerCompany,
        string SubCustomerAddress,
        string SubCustomerZIP,
        string SubCustomerCity,
        string SubCustomerCounty,
        string SubCustomerISO,
        string SubCustomerEMail,
        string SubCustomerNotify,
        string SubCustomerNotifyName,
        string SubCustomerNotifyLastName,
        string SubCustomerNotifyAddress,
        string SubCustomerNotifyZIP,
        string SubCustomerNotifyCity,
        string SubCustomerNotifyCounty,
        string SubCustomerNotifyISO,
        string SubCustomerNotifyEMail,
        string SubCustomerTechnician,
        string SubCustomerTechnicianName,
        string SubCustomerTechnicianLastName,
        string SubCustomerTechnicianAddress,
        string SubCustomerTechnicianZIP,
        string SubCustomerTechnicianCity,
        string SubCustomerTechnicianCounty,
        string SubCustomerTechnicianISO,
        string SubCustomerTechnicianEMail,
        OrderedDictionary aItemsQty
         )
    {
        

        // Login and Code are written without using their result, so they never make the return
        // value true on their own.
        SetAttribute(ref xmlOrderRow, "Login", null, Login);
        SetAttribute(ref xmlOrderRow, "Code", null, Licence);

        // When editing, each field is compared with the attribute of the same name on xmlLicence,
        // and bChanged becomes true if any one differs; the stored names are Rel, Emb, Host and
        // Rent. xmlLicence must carry every compared attribute, because a missing one makes
        // SetAttribute read Value from null and throw.
        bool bChanged = SetAttribute(ref xmlOrderRow, "Name", !bNew ? xmlLicence : null, Name);
        bChanged |= SetAttribute(ref xmlOrderRow, "Product", !bNew ? xmlLicence : null, Product);
        bChanged |= SetAttribute(ref xmlOrderRow, "Rel", !bNew ? xmlLicence : null, Release);
        bChanged |= SetAttribute(ref xmlOrderRow, "Edition", !bNew ? xmlLicence : null, Edition);
        bChanged |= SetAttribute(ref xmlOrderRow, "Database", !bNew ? xmlLicence : null, Database);
        bChanged |= SetAttribute(ref xmlOrderRow, "Disabled", !bNew ? xmlLicence : null, Disabled);
        bChanged |= SetAttribute(ref xmlOrderRow, "Demo", !bNew ? xmlLicence : null, Demo);
        bChanged |= SetAttribute(ref xmlOrderRow, "Emb", !bNew ? xmlLicence : null, Embedded);
        bChanged |= SetAttribute(ref xmlOrderRow, "Host", !bNew ? xmlLicence : null, Hosting);
        bChanged |= SetAttribute(ref xmlOrderRow, "SaaS", !bNew ? xmlLicence : null, SaaS);
        bChanged |= SetAttribute(ref xmlOrderRow, "Rent", !bNew ? xmlLicence : null, Rental);

        // Writes the Partner code and its Partner_ prefixed company and address fields, eight
        // attributes in all, comparing each one.
        bChanged |= SetCompanyAttributes(ref xmlOrderRow, "Partner",
                            !bNew ? xmlLicence : null,
                            Partner,
                            PartnerCompany,
                            PartnerAddress,
                            PartnerZIP,
                            PartnerCity,
                            PartnerCounty,
                            PartnerISO,
                            PartnerEMail);

        bChanged |= SetAttribute(ref xmlOrderRow, "Category", !bNew ? xmlLicence : null, Category);

        bChanged |= SetCompanyAttributes(ref xmlOrderRow, "Customer",
                                        !bNew ? xmlLicence : null,
                                        Customer,
                                        CustomerCompany,
                                        CustomerAddress,
                                        CustomerZIP,
                                        CustomerCity,
                                        CustomerCounty,
                                        CustomerISO,
                                        CustomerEMail);

        // A new licence also gets its first sub-licence, coded NEW, written into the same row, and
        // its item rows appended to the Table. AddPendingOrders and AddPendingItemsOrders rely on
        // this when they read a new LicOrd file for sub-licence and item values.
        if (bNew)
            bChanged |= AddSubLicenceOrder(xmlOrderRow, xmlLicence, bNew, Login, Licence, "NEW",
                                            Name,
                                           Disabled,
                                           Demo,
                                           Embedded,
                                           Hosting,
                                           SaaS,
                                           Rental,
                                           Partner,
                                           CustomerISO,
                                           SubCustomerAsCustomer,
                                           SubCustomer,
                                           SubCustomerCompany,
                                           SubCustomerAddress,
                                           SubCustomerZIP,
                                           SubCustomerCity,
                                           SubCustomerCounty,
                                           SubCustomerISO,
                                           SubCustomerEMail,
                                           SubCustomerNotify,
                                           SubCustomerNotifyName,
                                           SubCustomerNotifyLastName,
                                           SubCustomerNotifyAddress,
                                           SubCustomerNotifyZIP,
                                           SubCustomerNotifyCity,
                                           SubCustomerNotifyCounty,
                                           SubCustomerNotifyISO,
                                           SubCustomerNotifyEMail,
                                           SubCustomerTechnician,
                                           SubCustomerTechnicianName,
                                           SubCustomerTechnicianLastName,
                                           SubCustomerTechnicianAddress,
                                           SubCustomerTechnicianZIP,
                                           SubCustomerTechnicianCity,
                                           SubCustomerTechnicianCounty,
                                           SubCustomerTechnicianISO,
                                           SubCustomerTechnicianEMail,
                                           aItemsQty);
        return bChanged;
    }

    public static bool SaveSubLicenceOrder(
        XmlNode xmlLicence,
        bool bNew,
        string OrderFile,
        System.Web.SessionState.HttpSessionState Session,
        HttpServerUtility Server,
        string Name,
        bool Disabled,
        bool Demo,
        bool Embedded,
        bool Hosting,
        bool SaaS,
        bool Rental,
        string Partner,
        string CustomerISO,
        bool SubCustomerAsCustomer,
        string SubCustomer,
        string SubCustomerCompany,
        string SubCustomerAddress,
        string SubCustomerZIP,
        string SubCustomerCity,
        string SubCustomerCounty,
        string SubCustomerISO,
        string SubCustomerEMail,
        string SubCustomerNotify,
        string SubCustomerNotifyName,
        string SubCustomerNotifyLastName,
        string SubCustomerNotifyAddress,
        string SubCustomerNotifyZIP,
        string SubCustomerNotifyCity,
        string SubCustomerNotifyCounty,
        string SubCustomerNotifyISO,
        string SubCustomerNotifyEMail,
        string SubCustomerTechnician,
        string SubCustomerTechnicianName,
        string SubCustomerTechnicianLastName,
        string SubCustomerTechnicianAddress,
        string SubCustomerTechnicianZIP,
        string SubCustomerTechnicianCity,
        string SubCustomerTechnicianCounty,
        string SubCustomerTechnicianISO,
        string SubCustomerTechnicianEMail,
        OrderedDictionary aItemsQty)
    {
        //XML per la generazione di File Pending
        //Schema in App_Data/webLicences.xsd
        XmlDocument xdFinal = new XmlDocument();
        xdFinal.AppendChild(xdFinal.CreateXmlDeclaration("1.0", "utf-8", null));
        XmlElement xmlTable = xdFinal.CreateElement("maxs", "Table", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicences.xsd");
        xdFinal.AppendChild(xmlTable);
        XmlElement xmlOrderRow = xdFinal.CreateElement("maxs", "Row", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicences.xsd");
        xmlTable.AppendChild(xmlOrderRow);
        string Code;
        string Sub;

        // The licence Code is always read from xmlLicence, so it must exist even for a new
        // sub-licence; only Sub becomes NEW.
        Code = xmlLicence.Attributes["Code"].Value;
        if (!bNew)
            Sub = xmlLicence.Attributes["Sub"].Value;
        else
            Sub = "NEW";
        // As in SaveLicenceOrder, the session's User becomes the Login, and a false result means
        // no change and no file written.
        if (AddSubLicenceOrder(xmlOrderRow,
                                xmlLicence,
                                bNew,
                                Session["User"].ToString(),
                                Code,
                                Sub,
                                Name,
                                Disabled,
                                Demo,
                                Embedded,
                                Hosting,
                                SaaS,
                                Rental,
                                Partner,
                                CustomerISO,
                                SubCustomerAsCustomer,
                                SubCustomer,
                                SubCustomerCompany,
                                SubCustomerAddress,
                                SubCustomerZIP,
                                SubCustomerCity,
                                SubCustomerCounty,
                                SubCustomerISO,
                                SubCustomerEMail,
                                SubCustomerNotify,
                                SubCustomerNotifyName,
                                SubCustomerNotifyLastName,
                                SubCustomerNotifyAddress,
                                SubCustomerNotifyZIP,
                                SubCustomerNotifyCity,
                                SubCustomerNotifyCounty,
                                SubCustomerNotifyISO,
                                SubCustomerNotifyEMail,
                                SubCustomerTechnician,
                                SubCustomerTechnicianName,
                                SubCustomerTechnicianLastName,
                                SubCustomerTechnicianAddress,
                                SubCustomerTechnicianZIP,
                                SubCustomerTechnicianCity,
                                SubCustomerTechnicianCounty,
                                SubCustomerTechnicianISO,
                                SubCustomerTechnicianEMail,
                                aItemsQty))
        {
            
            if (string.IsNullOrWhiteSpace(OrderFile))
            {
                // New sub-licence files are named SubOrd plus the fourteen-digit timestamp and the
                // encoded code_sub, partner and customer ISO, the form AddPendingOrders searches
                // for.
                OrderFile =
                    GetPendingPath(Session, Server) +
                    @"\SubOrd" +
                    DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace("T", "").Replace(":", "") +
                    "_" +
                    HttpUtility.UrlEncode(Code + "_" + Sub) + HttpUtility.UrlEncode("§" + Partner + "§" + CustomerISO) +
                    ".xml";
            }
            else
            {
                LoadNotesFromFile(xdFinal.DocumentElement, OrderFile, Session["User"].ToString());
            }

            xdFinal.Save(OrderFile);

            return true;
        }


        return false;
    }

    private static bool AddSubLicenceOrder(
        XmlElement xmlOrderRow,
        XmlNode xmlLicence,
        bool bNew,
        string Login,
        string Licence,
        string SubLicence,
        string Name,
        bool Disabled,
        bool Demo,
        bool Embedded,
        bool Hosting,
        bool SaaS,
        bool Rental,
        string Partner,
        string CustomerISO,
        bool SubCustomerAsCustomer,
        string SubCustomer,
        string SubCustomerCompany,
        string SubCustomerAddress,
        string SubCustomerZIP,
        string SubCustomerCity,
        string SubCustomerCounty,
        string SubCustomerISO,
        string SubCustomerEMail,
        string SubCustomerNotify,
        string SubCustomerNotifyName,
        string SubCustomerNotifyLastName,
        string SubCustomerNotifyAddress,
        string SubCustomerNotifyZIP,
        string SubCustomerNotifyCity,
        string SubCustomerNotifyCounty,
        string SubCustomerNotifyISO,
        string SubCustomerNotifyEMail,
        string SubCustomerTechnician,
        string SubCustomerTechnicianName,
        string SubCustomerTechnicianLastName,
        string SubCustomerTechnicianAddress,
        string SubCustomerTechnicianZIP,
        string SubCustomerTechnicianCity,
        string SubCustomerTechnicianCounty,
        string SubCustomerTechnicianISO,
        string SubCustomerTechnicianEMail,
        OrderedDictionary aItemsQty)
    {
        bool bChanged = false;

        // These identifying fields are written on every call and do not feed bChanged. On a
        // licence row they overwrite the attributes AddLicenceOrder already set, because
        // SetAttribute reuses an attribute that already exists instead of adding a second one.
        SetAttribute(ref xmlOrderRow, "Login", null, Login);
        SetAttribute(ref xmlOrderRow, "Code", null, Licence);
        SetAttribute(ref xmlOrderRow, "Sub", null, SubLicence);
        SetAttribute(ref xmlOrderRow, "Name", null, Name);
        SetAttribute(ref xmlOrderRow, "Disabled", null, Disabled);
        SetAttribute(ref xmlOrderRow, "Demo", null, Demo);
        SetAttribute(ref xmlOrderRow, "Emb", null, Embedded);
        SetAttribute(ref xmlOrderRow, "Host", null, Hosting);
        SetAttribute(ref xmlOrderRow, "SaaS", null, SaaS);
        SetAttribute(ref xmlOrderRow, "Rent", null, Rental);
        SetAttribute(ref xmlOrderRow, "Partner", null, Partner);
        SetAttribute(ref xmlOrderRow, "Customer_ISO", null, CustomerISO);

        // With SubCustomerAsCustomer set, only that flag is written, with no reference licence, so
        // it always counts as a change. Otherwise the eight SubCustomer company attributes are
        // written and compared.
        if (SubCustomerAsCustomer)
            bChanged |= SetAttribute(ref xmlOrderRow, "SubCustomerAsCustomer", null, SubCustomerAsCustomer);
        else
            bChanged |= SetCompanyAttributes(ref xmlOrderRow, "SubCustomer",
                                            !bNew ? xmlLicence : null,
                                            SubCustomer,
                                            SubCustomerCompany,
                                            SubCustomerAddress,
                                            SubCustomerZIP,
                                            SubCustomerCity,
                                            SubCustomerCounty,
                                            SubCustomerISO,
                                            SubCustomerEMail);

        // The notify and technician contacts each write nine attributes: the code under the
        // prefix, plus _Name, _LastName and the address fields.
        bChanged |= SetPersonAttributes(ref xmlOrderRow, "SubCustomerNotify",
                                        !bNew ? xmlLicence : null,
                                        SubCustomerNotify,
                                        SubCustomerNotifyName,
                                        SubCustomerNotifyLastName,
                                        SubCustomerNotifyAddress,
                                        SubCustomerNotifyZIP,
                                        SubCustomerNotifyCity,
                                        SubCustomerNotifyCounty,
                                        SubCustomerNotifyISO,
                                        SubCustomerNotifyEMail);

        bChanged |= SetPersonAttributes(ref xmlOrderRow, "SubCustomerTechnician",
                                        !bNew ? xmlLicence : null,
                                        SubCustomerTechnician,
                                        SubCustomerTechnicianName,
                                        SubCustomerTechnicianLastName,
                                        SubCustomerTechnicianAddress,
                                        SubCustomerTechnicianZIP,
                                        SubCustomerTechnicianCity,
                                        SubCustomerTechnicianCounty,
                                        SubCustomerTechnicianISO,
                                        SubCustomerTechnicianEMail);

        //Se è una sotto licenza nuova, aggiungo tutti gli item con quantità diverse da zero

        if (bNew)
            bChanged |= AddItemOrder(xmlOrderRow.OwnerDocument.DocumentElement, Login, Licence, SubLicence,
                                        Name,
                                        Disabled,
                                        Demo,
                                        Embedded,
                                        Hosting,
                                        SaaS,
                                        Rental,
                                        Partner,
                                        CustomerISO, aItemsQty);

        // bChanged is true when any compared field differs, when SubCustomerAsCustomer is set, or,
        // for a new sub-licence, when some item has a non-zero quantity; in that last case the
        // item rows follow the order row in the root Table.
        return bChanged;
    }

    public static bool SaveItemOrder(
        string Licence,
        string SubLicence,
        string OrderFile,
        System.Web.SessionState.HttpSessionState Session,
        HttpServerUtility Server,
        string Name,
        bool Disabled,
        bool Demo,
        bool Embedded,
        bool Hosting,
        bool SaaS,
        bool Rental,
        string Partner,
        string CustomerISO,
        OrderedDictionary aItemsQty)
    {
        //XML per la generazione di File Pending
        //Schema in App_Data/webLicenceItems.xsd
        XmlDocument xdFinal = new XmlDocument();
        // The item order file is a Table in the items namespace holding only item rows, one for
        // each entry of aItemsQty, with no licence row before them.
        xdFinal.AppendChild(xdFinal.CreateXmlDeclaration("1.0", "utf-8", null));
        XmlElement xmlTable = xdFinal.CreateElement("maxs", "Table", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicenceItems.xsd");
        xdFinal.AppendChild(xmlTable);

        // A false result, when no entry has a non-zero quantity, writes no file and leaves any
        // existing one untouched.
        if (AddItemOrder(xmlTable,
                        Session["User"].ToString(), Licence, SubLicence,
                        Name,
                        Disabled,
                        Demo,
                        Embedded,
                        Hosting,
                        SaaS,
                        Rental,
                        Partner,
                        CustomerISO, aItemsQty))
        {
            if (string.IsNullOrWhiteSpace(OrderFile))
            {
                // Item order names are ItmOrd plus the timestamp and the encoded
                // licence_sub-licence, partner and customer ISO, the form AddPendingItemsOrders
                // searches for.
                OrderFile =
                    GetPendingPath(Session, Server) +
                    @"\ItmOrd" +
                    DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace("T", "").Replace(":", "") + 
                    "_" + 
                    HttpUtility.UrlEncode(Licence + "_" + SubLicence) + HttpUtility.UrlEncode("§" + Partner + "§" + CustomerISO) +
                    ".xml";
            }
            else
            {
                LoadNotesFromFile(xdFinal.DocumentElement, OrderFile, Session["User"].ToString());
            }

            xdFinal.Save(OrderFile);
            return true;
        }

        return false;
    }

    private static bool AddItemOrder(
        XmlElement xmlTable,
        string Login,
        string Licence,
        string SubLicence,
        string Name,
        bool Disabled,
        bool Demo,
        bool Embedded,
        bool Hosting,
        bool SaaS,
        bool Rental,   
        string Partner,
        string CustomerISO, OrderedDictionary aItemsQty)
    {
        // Entries are visited in insertion order, and each one adds a row even when all its
        // quantities are zero; zero quantities only skip their attribute, and only the quantity
        // attributes can make the result true. Every row repeats the licence identity, flags,
        // partner and customer ISO.
        bool bChanged = false;
        //Aggiungo tutti i classi di consumo con quantità diverse da zero
        System.Collections.IDictionaryEnumerator enumerator = aItemsQty.GetEnumerator();
        while (enumerator.MoveNext())
        {
            XmlElement xmlItemRow = xmlTable.OwnerDocument.CreateElement("maxs", "Row", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicenceItems.xsd");
            xmlTable.AppendChild(xmlItemRow);

            SetAttribute(ref xmlItemRow, "Login", null, Login);
            SetAttribute(ref xmlItemRow, "Code", null, Licence);
            SetAttribute(ref xmlItemRow, "Sub", null, SubLicence);
            SetAttribute(ref xmlItemRow, "Name", null, Name);
            SetAttribute(ref xmlItemRow, "Disabled", null, Disabled);
            SetAttribute(ref xmlItemRow, "Demo", null, Demo);
            SetAttribute(ref xmlItemRow, "Emb", null, Embedded);
            SetAttribute(ref xmlItemRow, "Host", null, Hosting);
            SetAttribute(ref xmlItemRow, "SaaS", null, SaaS);
            SetAttribute(ref xmlItemRow, "Rent", null, Rental);
            SetAttribute(ref xmlItemRow, "Partner", null, Partner);
            SetAttribute(ref xmlItemRow, "Customer_ISO", null, CustomerISO);

            string Item = (string)enumerator.Key;
            DateTime Expiry = new DateTime(1799, 12, 31);
            // Keys have the form item§expiry, and the text after the first § is parsed as the
            // expiry. A key without §, or with § as its first character, keeps the default expiry
            // from the line above; text that does not parse leaves Expiry at DateTime.MinValue,
            // because TryParse resets its out value on failure.
            if (Item.IndexOf("§") > 0)
            {
                DateTime.TryParse(Item.Substring(Item.IndexOf("§") + 1), out Expiry);
                Item = Item.Substring(0, Item.IndexOf("§"));
            }
            SetAttribute(ref xmlItemRow, "Item", null, Item);
            // Expiry uses the date-only overload, so it is stored as yyyy-MM-dd, the text
            // AddPendingItemsOrders later compares.
            SetAttribute(ref xmlItemRow, "Expiry", null, Expiry);

            // Each value must be a double array of at least three elements holding ActQty, FreeQty
            // and DemoQty in that order. Example: {2, 0, 1.5} writes ActQty 2 and DemoQty 1.5 and
            // no FreeQty.
            double[] aQty = (double[])enumerator.Value;
            if (aQty[0] != 0)
                bChanged |= SetAttribute(ref xmlItemRow, "ActQty", null, aQty[0]);
            if (aQty[1] != 0)
                bChanged |= SetAttribute(ref xmlItemRow, "FreeQty", null, aQty[1]);
            if (aQty[2] != 0)
                bChanged |= SetAttribute(ref xmlItemRow, "DemoQty", null, aQty[2]);

        }

        return bChanged;
    }

    public static bool AddNote(XmlElement xmlTable,
                                string AttachFile,
                                string Note,
                                DateTime NoteTimeStamp,
                                string NoteLogin,
                                out bool AttachFileExists)
    {
        // A row is added only when there is a note text or an attachment. With both blank, nothing
        // changes, AttachFileExists stays false and false is returned.
        AttachFileExists = false;

        if (!string.IsNullOrWhiteSpace(AttachFile) || !string.IsNullOrWhiteSpace(Note))
        {
            XmlElement xmlRow = xmlTable.OwnerDocument.CreateElement("maxs", "Row", "http://www.alrorel.it/Schema/2004/Smart/QR/QR_Licences/AllUsers/webLicenceNotes.xsd");
            // The row is appended before the duplicate check, but it has no Attach attribute yet,
            // so the scan cannot match the new row itself.
            xmlTable.AppendChild(xmlRow);

            //No attach doppi!
            if (!string.IsNullOrWhiteSpace(AttachFile))
            {
                // Attachment paths are compared ignoring case. A duplicate leaves this row's
                // Attach empty and sets AttachFileExists, while the note text is still kept.
                for (int i = 0; i < xmlTable.ChildNodes.Count && AttachFileExists == false; i++)
                {
                    XmlNode xnChild = xmlTable.ChildNodes[i];
                    if (xnChild.Attributes["Attach"] != null && string.Compare(xnChild.Attributes["Attach"].Value, AttachFile, true) == 0)
                    {
                        AttachFileExists = true;
                    }
                }
            }

            bool bChanged = SetAttribute(ref xmlRow, "Note", null, Note);
            bChanged |= SetAttribute(ref xmlRow, "Attach", null, AttachFileExists ? "" : AttachFile);
            // The timestamp is stored in the full s format down to the second, which RemoveNote
            // compares exactly. With no reference licence every setter returns true, so the result
            // is true whenever a row is added.
            bChanged |= SetAttribute(ref xmlRow, "NoteTimeStamp", null, NoteTimeStamp, false);
            bChanged |= SetAttribute(ref xmlRow, "NoteLogin", null, NoteLogin);

            return bChanged;
        }

        return false;
    }


    public static bool RemoveNote(XmlElement xmlTable, DateTime NoteTimeStamp, string NoteLogin)
    {
        //Elemento da togliere (identificazione pressapoco univoca)
        bool Removed = false;
        // Every row with an exact match on the s-format timestamp and the login is removed, so two
        // notes by one login within the same second are removed together. i-- steps back after a
        // removal so the child that moved into this index is not skipped.
        for (int i = 0; i < xmlTable.ChildNodes.Count; i++)
        {
            XmlNode xnChild = xmlTable.ChildNodes[i];
            if (xnChild.Attributes["NoteTimeStamp"] != null && xnChild.Attributes["NoteTimeStamp"].Value == NoteTimeStamp.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) &&
                xnChild.Attributes["NoteLogin"] != null && xnChild.Attributes["NoteLogin"].Value == NoteLogin)
            {
                Removed = true;
                xmlTable.RemoveChild(xnChild);
                i--;
            }
        }
        return Removed;
    }

    public static ArrayList CopyNotes(XmlElement xmlTable, string NewPath)
    {
        // Only rows with a non-blank Attach whose file exists are copied. Each file goes into
        // NewPath under its own file name, overwriting a file of that name there, and the row
        // points to the copy only once the copy is found on disk. The list returned holds the old
        // paths for later deletion; a blank NewPath copies nothing and returns an empty list.
        ArrayList alFilesCopied = new ArrayList();
        //Copyto in altra posizione due step, 1 creazione files, 2 cancellazione attach (nel flusso corretto)
        if (!string.IsNullOrWhiteSpace(NewPath))
        {
            for (int i = 0; i < xmlTable.ChildNodes.Count; i++)
            {
                XmlNode xnChild = xmlTable.ChildNodes[i];
                if (xnChild.Attributes["Attach"] != null && !string.IsNullOrWhiteSpace(xnChild.Attributes["Attach"].Value))
                {
                    string OldFile = xnChild.Attributes["Attach"].Value;
                    string NewFile = NewPath + @"\" + Path.GetFileName(OldFile);
                    if (File.Exists(OldFile))
                    {
                        File.Copy(OldFile, NewFile, true);
                        if (File.Exists(NewFile))
                        {
                            xnChild.Attributes["Attach"].Value = NewFile;
                            alFilesCopied.Add(OldFile.Clone());
                        }
                    }
                }
            }
        }
        return alFilesCopied;
    }

    public static void DeleteNotes(XmlElement xmlTable)
    {
        // Deletes each attached file that still exists, then removes its folder if no files are
        // left in it, so a per-order attachment folder goes with its last file. The note rows
        // themselves stay in xmlTable.
        for (int i = 0; i < xmlTable.ChildNodes.Count; i++)
        {
            XmlNode xnChild = xmlTable.ChildNodes[i];
            if (xnChild.Attributes["Attach"] != null && !string.IsNullOrWhiteSpace(xnChild.Attributes["Attach"].Value))
            {
                string OldFile = xnChild.Attributes["Attach"].Value;
                if (File.Exists(OldFile))
                    File.Delete(OldFile);
                if (Directory.Exists(Path.GetDirectoryName(OldFile)) && Directory.GetFiles(Path.GetDirectoryName(OldFile)).Length == 0)
                    Directory.Delete(Path.GetDirectoryName(OldFile));
            }
        }
    }
    #endregion

    #region funzioni di settaggio attributi

    /// <summary>
    /// Returns true when no reference licence is given, or when the new text differs,
    /// case-sensitively, from the reference attribute of the same name. An existing attribute on
    /// xmlRow is reused, so calling twice overwrites instead of adding a second one. A null row or
    /// a blank name writes nothing and returns false.
    /// </summary>
    public static bool SetAttribute(ref XmlElement xmlRow, string Attribute, XmlNode xmlLicence, string aString)
    {
        bool bChanged = false;
        if (xmlRow != null && !string.IsNullOrWhiteSpace(Attribute))
        {
            bChanged |= xmlLicence == null || aString != xmlLicence.Attributes[Attribute].Value;

            XmlAttribute xmlAttr = xmlRow.Attributes[Attribute];
            if (xmlAttr == null)
            {
                xmlAttr = xmlRow.OwnerDocument.CreateAttribute(Attribute);
                xmlRow.Attributes.Append(xmlAttr);
            }
            xmlAttr.Value = aString;
        }
        return bChanged;
    }

    public static bool SetAttribute(ref XmlElement xmlRow, string Attribute, XmlNode xmlLicence, double aDouble)
    {
        bool bChanged = false;
        if (xmlRow != null && !string.IsNullOrWhiteSpace(Attribute))
        {
            // The g format with the invariant culture writes 2.0 as 2 and 1.5 as 1.5, with a dot
            // whatever the server culture. The comparison ignores case, which matters for exponent
            // forms such as 1E+20.
            string aString = aDouble.ToString("g", System.Globalization.NumberFormatInfo.InvariantInfo);

            bChanged |= xmlLicence == null || aString.ToLower() != xmlLicence.Attributes[Attribute].Value.ToLower();

            XmlAttribute xmlAttr = xmlRow.Attributes[Attribute];
            if (xmlAttr == null)
            {
                xmlAttr = xmlRow.OwnerDocument.CreateAttribute(Attribute);
                xmlRow.Attributes.Append(xmlAttr);
            }
            xmlAttr.Value = aString;
        }
        return bChanged;
    }

    public static bool SetAttribute(ref XmlElement xmlRow, string Attribute, XmlNode xmlLicence, DateTime aDateTime, bool bDateOnly = true)
    {
        bool bChanged = false;
        if (xmlRow != null && !string.IsNullOrWhiteSpace(Attribute))
        {
            string aString;
            // Date-only keeps the first 10 characters of the s format, yyyy-MM-dd; otherwise the
            // full yyyy-MM-ddTHH:mm:ss is kept, as AddNote asks for.
            if (bDateOnly)
                aString = aDateTime.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Substring(0, 10);
            else
                aString = aDateTime.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);

            bChanged |= xmlLicence == null || aString.ToLower() != xmlLicence.Attributes[Attribute].Value.ToLower();

            XmlAttribute xmlAttr = xmlRow.Attributes[Attribute];
            if (xmlAttr == null)
            {
                xmlAttr = xmlRow.OwnerDocument.CreateAttribute(Attribute);
                xmlRow.Attributes.Append(xmlAttr);
            }
            xmlAttr.Value = aString;
        }
        return bChanged;
    }

    public static bool SetAttribute(ref XmlElement xmlRow, string Attribute, XmlNode xmlLicence, bool aBool)
    {
        bool bChanged = false;
        if (xmlRow != null && !string.IsNullOrWhiteSpace(Attribute))
        {
            // bool.ToString gives True or False, so the reference is compared ignoring case and a
            // stored true or false still matches; the written value keeps the capitalised form.
            bChanged |= xmlLicence == null || aBool.ToString().ToLower() != xmlLicence.Attributes[Attribute].Value.ToLower();

            XmlAttribute xmlAttr = xmlRow.Attributes[Attribute];
            if (xmlAttr == null)
            {
                xmlAttr = xmlRow.OwnerDocument.CreateAttribute(Attribute);
                xmlRow.Attributes.Append(xmlAttr);
            }
            xmlAttr.Value = aBool.ToString();
        }
        return bChanged;
    }

    public static bool SetCompanyAttributes(ref XmlElement xmlRow,
                                            string AttributesPfx,
                                            XmlNode xmlLicence,
                                            string Code,
                                            string Company,
                                            string Address,
                                            string ZIP,
                                            string City,
                                            string County,
                                            string ISO,
                                            string EMail)
    {
        bool bChanged = false;
        if (xmlRow != null && !string.IsNullOrWhiteSpace(AttributesPfx))
        {
            // The prefix alone holds the code, followed by seven suffixed fields, eight attributes
            // in all; every one is compared, so a change to any field marks the company as
            // changed.
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx, xmlLicence, Code);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_Company", xmlLicence, Company);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_Address", xmlLicence, Address);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_ZIP", xmlLicence, ZIP);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_City", xmlLicence, City);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_County", xmlLicence, County);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_ISO", xmlLicence, ISO);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_EMail", xmlLicence, EMail);
        }
        return bChanged;
    }

    public static bool SetPersonAttributes(ref XmlElement xmlRow,
                                            string AttributesPfx,
                                            XmlNode xmlLicence,
                                            string Code,
                                            string Name,
                                            string LastName,
                                            string Address,
                                            string ZIP,
                                            string City,
                                            string County,
                                            string ISO,
                                            string EMail)
    {
        bool bChanged = false;
        if (xmlRow != null && !string.IsNullOrWhiteSpace(AttributesPfx))
        {
            // Same pattern as SetCompanyAttributes, with _Name and _LastName in place of _Company,
            // nine attributes in all.
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx, xmlLicence, Code);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_Name", xmlLicence, Name);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_LastName", xmlLicence, LastName);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_Address", xmlLicence, Address);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_ZIP", xmlLicence, ZIP);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_City", xmlLicence, City);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_County", xmlLicence, County);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_ISO", xmlLicence, ISO);
            bChanged |= SetAttribute(ref xmlRow, AttributesPfx + "_EMail", xmlLicence, EMail);
        }
        return bChanged;
    }
    #endregion
}
