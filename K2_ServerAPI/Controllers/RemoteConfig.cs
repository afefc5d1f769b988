/*
 * Receives a URL-encoded XML request encrypted with a token, decrypts it, resolves a configuration
 * code in the configuration SQL database and returns a URL-encoded answer document whose root text
 * is the re-encrypted result; a GET action issues a token. Each POST action follows one sequence:
 * check the settings sections, settle the token, decrypt, require User/Info, Hosts/Address and
 * Companies/Database entries plus some serial data, pick the code source, then work through
 * K2Configuration helpers on one opened connection. GetConfiguration reads status and fills the
 * request node, UpdateConfiguration inserts or updates the configuration row and its child rows
 * and may send an email, and VerifyConfiguration stamps the last use, recomputes an expiry and
 * reports Verified. The token that decrypts a request is the same one that encrypts its answer.
 */
using Microsoft.AspNetCore.Mvc;

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using MideNex;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace K2_ServerAPI.Controllers
{
    /// <summary>
    /// Action routes are relative to api/RemoteConfig, the class name replacing the [controller]
    /// token, so the POST actions answer at api/RemoteConfig/getconfiguration, /updateconfiguration
    /// and /verifyconfiguration and the token action at api/RemoteConfig/token. With ApiController,
    /// the [FromBody] strings come from the request body and the untagged simple strings bind from
    /// the query string.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class RemoteConfig : K2ControllerBase
    {
        /// <summary>
        /// Hands the logger and the bound settings to the base class. The actions read them back
        /// through the inherited m_Logger and m_Settings and keep no state of their own, so each
        /// request works only from those settings and its own parameters.
        /// </summary>
        public RemoteConfig(ILogger<ControllerBase> Logger,
            IOptions<K2SettingsAPI> Settings)
            : base(    Logger,     Settings)
        {
        }

        /// <summary>
        /// Gets a new token for remote config updates.  
        /// </summary>
        /// <param name="Address"> The target server address where to open websocket (usually the caller address).</param>
        /// <returns>The plain token for decrypting requests.</returns>
        /// <list type="table">      
        /// <TR> <TD>Address</TD> <TD>NA</TD> <TD>
        ///  The target server address.
        /// </TD></TR>
        /// </list>
        [HttpGet("token")]
        public string GetToken(string Address)
        {
            // Log call to an obsolete/to be removed API
            K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, nameof(GetToken),
                    "Call to an obsolete API to be removed!");
            //
            // Compute the token
            return new Tokens(m_Logger, m_Settings).GetTokenFor(m_Settings!.requests.Tokens.token,
                "Tokens.token", HttpContext?.Connection);
        }

        /// <summary>
        /// Sends an encrypted request based on a provided valid token and an xml command.
        /// </summary>
        /// <param name="Token">The token for decrypting and encypting with.</param>
        /// <param name="Request">The encrypted xml request.</param>
        /// <returns>The encrypted answer if the token was valide and decryptioon successful, the empty string otherwise.</returns>
        /// <list type="table">      
        /// <TR> <TD>Token</TD> <TD>NA</TD> <TD>
        ///  Provided in all the other cases.
        /// </TD></TR>
        /// <TR> <TD>Request '.../getconfiguration/...'</TD> <TD>NA</TD> <TD>
        ///  Only action supported is 'getconfiguration'.<br/>
        ///  The version is requested but not considered.<br/>
        ///  The USER subscription code or modules serial are required.
        /// </TD></TR>
        /// </list>
        [HttpPost("getconfiguration")]
        public string GetConfiguration(string? Token,
            [FromBody] string? Request)
        {
            // sAnswer is returned empty when a settings section is missing or no valid token is
            // available. Every other path ends by URL-encoding the answer document, even when
            // decryption or a later step failed; in that case the root element carries no
            // encrypted text. The root is named after the settings entry, so a reply can be
            // matched to the action that produced it.
            string sAnswer = string.Empty;
            // All three sections are needed first because the token check reads
            // RemoteConfig.getconfiguration. The nested null tests short-circuit, so
            // m_Settings.requests is never read while m_Settings is null.
            if ((m_Settings is object)
                && (m_Settings.requests is object)
                && (m_Settings.requests.RemoteConfig is object))
            {
                // bValidToken is assigned on both branches below. A supplied token is checked
                // against the same settings entry that the fallback reads from.
                bool bValidToken;
                // With no Token, this is the first request from desktop, problably an old version of K2
                // Get it and set  bValidToken accordingly  
                if (string.IsNullOrWhiteSpace(Token))
                {
                    // HasValid receives the configured entry and its name. Its return value
                    // becomes the token for decrypting the request and for encrypting the answer.
                    // An empty or whitespace result means there is no usable token, so the action
                    // returns the empty string.
                    Token = HasValid(m_Settings.requests.RemoteConfig.getconfiguration,
                        "RemoteConfig.getconfiguration");
                    bValidToken = !string.IsNullOrWhiteSpace(Token);
                }
                else
                    bValidToken = IsValid(Token,
                        m_Settings.requests.RemoteConfig.getconfiguration,
                        "RemoteConfig.getconfiguration");
                //
                if (bValidToken)
                {
                    // The answer is a fresh document, separate from the decrypted request. Its
                    // single root element later receives the encrypted request node as inner text.
                    XmlDocument xmlAnswer = new();
                    if (xmlAnswer is object)
                    {
                        xmlAnswer.AppendChild(xmlAnswer.CreateElement("RemoteConfig.getconfiguration"));
                        // xmlNode stays null if DecryptRequest throws. The exception is logged and
                        // swallowed, so the caller still gets the URL-encoded, empty answer root
                        // instead of an HTTP error. The body is URL-decoded before decryption,
                        // mirroring the UrlEncode applied to every answer.
                        XmlNode? xmlNode = null;
                        try
                        { xmlNode = K2Crypt.DecryptRequest(System.Web.HttpUtility.UrlDecode(Request), Token, null, m_Logger); }
                        catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(GetConfiguration), ex); }
                        if (xmlNode is object)
                        {
                            // OwnerDocument is needed to create attributes that can be appended to
                            // the decrypted node. The node's attribute collection later receives
                            // code, NFS, newConfiguration, maxHosts, maxCompanies and disabled. If
                            // either is null, or the configsql settings are missing, the database
                            // is skipped entirely and the root stays empty.
                            XmlDocument? xmlDocument = xmlNode.OwnerDocument;
                            XmlAttributeCollection? xmlAttributes = xmlNode.Attributes;
                            if ((xmlDocument is object) && (xmlAttributes is object)
                                && (m_Settings.configsql is object))
                            {
                                // A null connection skips all database work and leaves the answer
                                // root empty. The connection is opened once and shared by every
                                // K2Configuration call below. It is closed before the answer
                                // attributes are written, because those only touch the in-memory
                                // node.
                                SqlConnection? sqlCon = m_Settings.configsql.NewSQLConnection(null, m_Logger);
                                if (sqlCon is object)
                                {
                                    // Open connection
                                    sqlCon.Open();
                                    //
                                    // Set the wished status
                                    string sVersion = string.Empty;
                                    // The version attribute is optional. When it is absent,
                                    // sVersion stays empty and is passed that way to the fill
                                    // helpers and to badVersion.
                                    XmlAttribute? xmlAttVersion = xmlAttributes["version"];
                                    if (xmlAttVersion is object)
                                        sVersion = xmlAttVersion.Value;
                                    //
                                    bool bNew = false, bDisabled = false, bVersion = false, bOptions = false;
                                    // These defaults are what the answer reflects when no lookup
                                    // overwrites them. Zero limits are left out of the answer, and
                                    // an empty sCode suppresses the code attribute. bNew can only
                                    // become true through the module-serial lookup.
                                    short nMaxHosts = 0; short nMaxCompanies = 0;
                                    string sCode = string.Empty, sDisableReason = string.Empty;
                                    //
                                    // Get the list of fragments
                                    XmlNodeList? nlUserInfo = xmlNode.SelectNodes("User/Info");
                                    XmlNodeList? nlUserHosts = xmlNode.SelectNodes("Hosts/Address");
                                    XmlNodeList? nlCompanies = xmlNode.SelectNodes("Companies/Database");
                                    // bNFS may be written twice: first by GetSerials from the
                                    // request, then overwritten by the web or desk code lookup.
                                    // The module-serial lookup instead receives it as an input.
                                    bool bNFS = false;
                                    List<K2ModuleFragment>? lstModules = null;
                                    string sWebSerial = string.Empty, sWebCustomer = string.Empty, sDeskSerial = string.Empty;
                                    // The conditions short-circuit left to right, so GetSerials
                                    // runs only when all three lists are non-empty. GetSerials
                                    // fills the module list, web serial, web customer, desk serial
                                    // and NFS flag from the node. The request is accepted only if
                                    // GetSerials returns true and at least one source was found: a
                                    // non-empty module list, a desk serial or a web customer. For
                                    // example, two Hosts/Address entries but no Companies/Database
                                    // entry fails the Count test and logs cfgInvalid, and
                                    // processing still falls through to closing the connection and
                                    // building the answer.
                                    if ((nlUserInfo is object) && (nlUserInfo.Count > 0) &&
                                        (nlUserHosts is object) && (nlUserHosts.Count > 0) &&
                                        (nlCompanies is object) && (nlCompanies.Count > 0) &&
                                        // Gets subscriptions and modules fragments 
                                        K2Configuration.GetSerials(ref xmlNode, out lstModules, out sWebSerial, out sWebCustomer, out sDeskSerial, out bNFS) &&
                                        // Verify something was found
                                        (((lstModules is object) && (lstModules.Count > 0)) ||
                                            !string.IsNullOrWhiteSpace(sDeskSerial) || !string.IsNullOrWhiteSpace(sWebCustomer)))
                                    {
                                        // Gets the configuration code from status
                                        // Gets configuration parameters from status
                                        DateTime dtTBModified = DateTime.MinValue;
                                        // Source precedence is web customer, then desk serial,
                                        // then module list, so a request carrying both a web
                                        // customer and a desk serial gets its code from the web
                                        // subscription alone. The web lookup may also rewrite
                                        // sWebSerial through ref. Web and desk lookups report the
                                        // row's modification time in dtTBModified for the fill
                                        // helpers; the module lookup leaves it at
                                        // DateTime.MinValue. User info is filled for a new
                                        // configuration too, even when sCode is empty, but the
                                        // fragment, host and company fills run only when bNew is
                                        // false.
                                        if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                            sCode = K2Configuration.GetConfigurationCodeFromWebSubscription(ref sWebSerial, sWebCustomer,
                                            out bNFS, out nMaxHosts, out nMaxCompanies, out dtTBModified, out bDisabled, out sDisableReason, sqlCon, m_Logger);
                                        else if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                            sCode = K2Configuration.GetConfigurationCodeFromConfigurationKey(sDeskSerial,
                                                out bNFS, out nMaxHosts, out nMaxCompanies, out dtTBModified, out bDisabled, out sDisableReason, sqlCon, m_Logger);
                                        else if (lstModules is object)
                                            sCode = K2Configuration.oldGetConfigurationCodeFromSerials(lstModules, bNFS,
                                                out bNew, out nMaxHosts, out nMaxCompanies,
                                                out bDisabled, out sDisableReason, sqlCon, m_Logger);
                                        //
                                        if (bNew || !string.IsNullOrWhiteSpace(sCode))
                                        {
                                            // Fill the user info
                                            K2Configuration.FillUserInfo(sCode, K2Configuration.FillType.All, ref xmlNode,
                                                sqlCon, m_Logger, out bool bPrivacyApplied, null, true);
                                            //
                                            if (!bNew)
                                            {
                                                // Fill subscriptions, Desk and others otherwise
                                                if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                                    K2Configuration.FillWebFragments(sCode, true, bNFS, false, out bOptions, sVersion,
                                                        dtTBModified, out bVersion,
                                                        ref xmlNode, ref lstModules, sqlCon, m_Logger);
                                                // The web and desk fills are two independent ifs
                                                // rather than the else-if chain used for the code
                                                // lookup. A request with both a web customer and a
                                                // desk serial therefore gets both filled, and the
                                                // desk call's bOptions and bVersion replace those
                                                // from the web call.
                                                if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                                    K2Configuration.FillDeskModules(sCode, true, bNFS, false, out bOptions, sVersion,
                                                        dtTBModified, out bVersion,
                                                       ref xmlNode, ref lstModules, sqlCon, m_Logger);
                                                // Verify if versions has to be disabled
                                                if (bVersion)
                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(GetConfiguration),
                                                        K2Translate.badVersion(sVersion, sCode));
                                                // Verify if installaed options has to be disabled
                                                if (bOptions)
                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(GetConfiguration),
                                                        K2Translate.badOptions(sCode));
                                                // Hosts and Companies
                                                K2Configuration.FillHostAddresses(sCode, K2Configuration.FillType.All, true, ref xmlNode,
                                                    sqlCon, m_Logger);
                                                // Hosts and companies are filled with FillType.All,
                                                // so stored rows are merged into the request node. A
                                                // new configuration skips these fills, so its answer
                                                // has no host, company or fragment data from the
                                                // database.
                                                K2Configuration.FillCompanyDatabases(sCode, K2Configuration.FillType.All, ref xmlNode,
                                                    sqlCon, m_Logger);
                                            }
                                        }
                                        else
                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(GetConfiguration),
                                                K2Translate.cfgInvalid());
                                    }
                                    else
                                        K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(GetConfiguration),
                                            K2Translate.cfgInvalid());
                                    //
                                    sqlCon.Close();
                                    // Answer attributes are written onto the decrypted request
                                    // node itself, so the encrypted reply is the caller's own
                                    // request enriched with database data. Each attribute is added
                                    // only when it carries information: code when non-empty, NFS
                                    // when true, newConfiguration when bNew, and the limits when
                                    // non-zero.
                                    if (!string.IsNullOrWhiteSpace(sCode))
                                    {
                                        XmlAttribute xmlAttCode = xmlDocument.CreateAttribute("code");
                                        xmlAttCode.Value = sCode;
                                        xmlAttributes.Append(xmlAttCode);
                                    }
                                    if (bNFS)
                                    {
                                        XmlAttribute xmlAttNFS = xmlDocument.CreateAttribute("NFS");
                                        xmlAttNFS.Value = bool.TrueString;
                                        xmlAttributes.Append(xmlAttNFS);
                                    }
                                    if (bNew)
                                    {
                                        XmlAttribute xmlAttNewCfg = xmlDocument.CreateAttribute("newConfiguration");
                                        xmlAttNewCfg.Value = bNew.ToString();
                                        xmlAttributes.Append(xmlAttNewCfg);
                                    }
                                    // A negative limit is non-zero, so it is sent. With nMaxHosts
                                    // of -1 the answer carries maxHosts="-1", a value the update
                                    // and verify actions treat as no limit.
                                    if (nMaxHosts != 0)
                                    {
                                        XmlAttribute xmlAttMaxHosts = xmlDocument.CreateAttribute("maxHosts");
                                        xmlAttMaxHosts.Value = nMaxHosts.ToString();
                                        xmlAttributes.Append(xmlAttMaxHosts);
                                    }
                                    if (nMaxCompanies != 0)
                                    {
                                        XmlAttribute xmlAttMaxCompanies = xmlDocument.CreateAttribute("maxCompanies");
                                        xmlAttMaxCompanies.Value = nMaxCompanies.ToString();
                                        xmlAttributes.Append(xmlAttMaxCompanies);
                                    }
                                    // The disabled attribute is raised by a stored disable flag or
                                    // by a failed version or options check in the fill helpers. A
                                    // generated message is used whenever the stored reason is
                                    // blank or a check failed, chosen in the order version,
                                    // options, disabled. Only a stored disable with a non-blank
                                    // reason sends that reason verbatim. For example, bDisabled
                                    // true with sDisableReason "R" and both checks false yields
                                    // disabled="R"; adding bVersion true yields the badVersion
                                    // text instead.
                                    if (bDisabled | bVersion | bOptions)
                                    {
                                        XmlAttribute xmlAttMaxCompanies = xmlDocument.CreateAttribute("disabled");
                                        if (string.IsNullOrWhiteSpace(sDisableReason) | bVersion | bOptions)
                                        {
                                            if (bVersion)
                                                xmlAttMaxCompanies.Value = K2Translate.badVersion(sVersion, sCode);
                                            else if (bOptions)
                                                xmlAttMaxCompanies.Value = K2Translate.badOptions(sCode);
                                            else
                                                xmlAttMaxCompanies.Value = K2Translate.cfgDisabled(sCode);
                                        }
                                        else
                                            xmlAttMaxCompanies.Value = sDisableReason;
                                        xmlAttributes.Append(xmlAttMaxCompanies);
                                    }
                                    //
                                    if (xmlAnswer.DocumentElement is object)
                                    {
                                        // EncryptNode serializes the enriched request node with
                                        // the same token. Assigning InnerText makes the encrypted
                                        // string the root's text, with XML escaping applied to any
                                        // markup characters. An encryption exception is logged and
                                        // leaves the root without text, the same shape as the
                                        // other failed paths.
                                        try
                                        { xmlAnswer.DocumentElement.InnerText = K2Crypt.EncryptNode(xmlNode, Token, null, m_Logger); }
                                        catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(GetConfiguration), ex); }
                                    }
                                }
                            }
                        }
                        //
                        sAnswer = System.Web.HttpUtility.UrlEncode(xmlAnswer.OuterXml);
                    }
                }
            }
            //
            return sAnswer;
        }

        /// <summary>
        /// Sends an encrypted request based on a provided valid token and an xml command.
        /// </summary>
        /// <param name="Token">The token for encrypting and decypting with.</param>
        /// <param name="Service">The calling service name.</param>
        /// <param name="Request">The encrypted xml request.</param>
        /// <returns>The encrypted answer if the token was valide and decryptioon successful, the empty string otherwise.</returns>
        [HttpPost("updateconfiguration")]
        public string UpdateConfiguration(string? Token, string? Service,
            [FromBody] string? Request)
        {
            // Update internal status
            string sAnswer = string.Empty;
            // As in GetConfiguration, the empty string is returned only when a settings section is
            // missing or no valid token is available. Once decryption is attempted, the reply is
            // the URL-encoded answer document. Its root holds encrypted text only when every
            // database write in the chain below succeeded.
            if ((m_Settings is object)
                && (m_Settings.requests is object)
                && (m_Settings.requests.RemoteConfig is object))
            {
                // Service is written to the PingService column by both the insert and the update
                // statements, so it is normalised and tagged before any database call. A blank
                // name becomes API, a supplied token appends " tk", and the module-serial lookup
                // appends " sn". For example, a caller named Svc that sends a token and only
                // module serials is recorded as "Svc tk sn".
                if (string.IsNullOrWhiteSpace(Service))
                    Service = "API";
                bool bValidToken;
                if (string.IsNullOrWhiteSpace(Token))
                {
                    // With no token supplied, the configured updateconfiguration entry provides it
                    // and no " tk" tag is added. An empty result leaves bValidToken false, and the
                    // action returns the empty string.
                    Token = HasValid(m_Settings.requests.RemoteConfig.updateconfiguration,
                        "RemoteConfig.updateconfiguration");
                    bValidToken = !string.IsNullOrWhiteSpace(Token);
                }
                else
                {
                    Service += " tk";
                    bValidToken = IsValid(Token, m_Settings.requests.RemoteConfig.updateconfiguration,
                        "RemoteConfig.updateconfiguration");
                }
                if (bValidToken)
                {
                    XmlDocument xmlAnswer = new();
                    if (xmlAnswer is object)
                    {
                        // The root element name mirrors the settings entry. The caller receives
                        // this root even when decryption or later steps fail.
                        xmlAnswer.AppendChild(xmlAnswer.CreateElement("RemoteConfig.updateconfiguration"));
                        XmlNode? xmlNode = null;
                        try
                        {
                            // A decryption exception is logged and leaves xmlNode null. That skips
                            // all database work but still returns the URL-encoded empty answer
                            // root.
                            xmlNode = K2Crypt.DecryptRequest(System.Web.HttpUtility.UrlDecode(Request), Token, null, m_Logger);
                        }
                        catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(UpdateConfiguration), ex); }
                        if ((xmlNode is object)
                            && (m_Settings.configsql is object))
                        {
                            XmlDocument? xmlDocument = xmlNode.OwnerDocument;
                            XmlAttributeCollection? xmlAttributes = xmlNode.Attributes;
                            // Here the connection object is created before the document and
                            // attribute checks, but it is opened only when all three are present.
                            SqlConnection? sqlCon = m_Settings.configsql.NewSQLConnection(null, m_Logger);
                            if ((xmlDocument is object) && (xmlAttributes is object) && (sqlCon is object))
                            {
                                // Open connection
                                sqlCon.Open();
                                //
                                // Set the wished status
                                string sVersion = string.Empty;
                                // sVersion matters more here than in GetConfiguration. When it is
                                // non-empty, it is echoed back as a version attribute on success
                                // and written to the WebVersion or DeskVersion column of an
                                // existing configuration.
                                XmlAttribute? xmlAttVersion = xmlAttributes["version"];
                                if (xmlAttVersion is object)
                                    sVersion = xmlAttVersion.Value;
                                //
                                string sCode = string.Empty, sHost = string.Empty, sCompany = string.Empty;
                                //
                                // Get the list of fragments
                                XmlNodeList? nlUserInfo = xmlNode.SelectNodes("User/Info");
                                XmlNodeList? nlUserHosts = xmlNode.SelectNodes("Hosts/Address");
                                XmlNodeList? nlCompanies = xmlNode.SelectNodes("Companies/Database");
                                bool bNFS = false;
                                List<K2ModuleFragment>? lstModules = null;
                                string sWebSerial = string.Empty, sWebCustomer = string.Empty, sDeskSerial = string.Empty;
                                // This is the same acceptance test as in GetConfiguration. A
                                // rejected request logs cfgInvalid and writes nothing, and the
                                // answer root stays empty because encryption happens only on the
                                // success path.
                                if ((nlUserInfo is object) && (nlUserInfo.Count > 0) &&
                                    (nlUserHosts is object) && (nlUserHosts.Count > 0) &&
                                    (nlCompanies is object) && (nlCompanies.Count > 0) &&
                                    // Gets subscription and modules fragments 
                                    K2Configuration.GetSerials(ref xmlNode, out lstModules, out sWebSerial, out sWebCustomer, out sDeskSerial, out bNFS) &&
                                    // Verify something was found
                                    (((lstModules is object) && (lstModules.Count > 0)) ||
                                        !string.IsNullOrWhiteSpace(sDeskSerial) || !string.IsNullOrWhiteSpace(sWebCustomer)))
                                {
                                    // The limits start at zero. If a lookup reports zero, every
                                    // request is rejected, because an accepted request always has
                                    // at least one host: with nMaxHosts 0 and one host, both 1 > 0
                                    // and 0 >= 0 hold.
                                    short nMaxHosts = 0;
                                    short nMaxCompanies = 0;
                                    // bFragmentsDisabled and bNamesUpdated receive the fill
                                    // helpers' check results. When either is set, every write
                                    // below is blocked and the method ends without answer text.
                                    bool bNewCfg = false, bDisabled = false, bFragmentsDisabled = false;
                                    bool bNamesUpdated = false;
                                    string sDisableReason = string.Empty;
                                    DateTime dtTBModified = DateTime.MinValue;
                                    // Gets the configuration code from subscription
                                    if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                        sCode = K2Configuration.GetConfigurationCodeFromWebSubscription(ref sWebSerial, sWebCustomer,
                                            out bNFS, out nMaxHosts, out nMaxCompanies, out dtTBModified, out bDisabled, out sDisableReason, sqlCon, m_Logger);
                                    else if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                        sCode = K2Configuration.GetConfigurationCodeFromConfigurationKey(sDeskSerial,
                                            out bNFS, out nMaxHosts, out nMaxCompanies, out dtTBModified, out bDisabled, out sDisableReason, sqlCon, m_Logger);
                                    else if (lstModules is object)
                                    {
                                        // Only this source appends the sn tag. It alone can set
                                        // bNewCfg, which later leads to inserting a new row under
                                        // a freshly generated code instead of updating an existing
                                        // one.
                                        Service += " sn";
                                        sCode = K2Configuration.oldGetConfigurationCodeFromSerials(lstModules, bNFS,
                                            out bNewCfg, out nMaxHosts, out nMaxCompanies,
                                            out bDisabled, out sDisableReason, sqlCon, m_Logger);
                                    }
                                    // The checks run in order and the first failure wins: disabled
                                    // configuration, then too many hosts, then too many companies.
                                    // Each failure logs and clears sCode, and because the write
                                    // block sits in the final else, nothing is written and no
                                    // answer text is produced. A negative limit switches its check
                                    // off: 5 hosts against nMaxHosts -1 pass, while 5 hosts
                                    // against nMaxHosts 4 fail. The counts compared are those the
                                    // caller sent, before any fill.
                                    if (bNewCfg || !string.IsNullOrWhiteSpace(sCode))
                                    {
                                        if (bDisabled)
                                        {
                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                K2Translate.cfgDisabled(sCode));
                                            sCode = string.Empty;
                                        }
                                        else if ((nlUserHosts.Count > nMaxHosts) && (nMaxHosts >= 0))
                                        {
                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                K2Translate.cfgMaxHost(nMaxHosts, sCode));
                                            sCode = string.Empty;
                                        }
                                        else if ((nlCompanies.Count > nMaxCompanies) && (nMaxCompanies >= 0))
                                        {
                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                K2Translate.cfgMaxCompany(nMaxCompanies, sCode));
                                            sCode = string.Empty;
                                        }
                                        else
                                        {
                                            //
                                            // Fill user info and HostAddresses and CompanyDatabases
                                            if (!bNewCfg)
                                            {
                                                // Existing configurations first merge stored data
                                                // into the request with FillType.OnlyMissing. Values
                                                // the caller sent are kept and only gaps are filled
                                                // from the database before everything is written
                                                // back below. A new configuration skips this and
                                                // goes straight to the insert.
                                                K2Configuration.FillUserInfo(sCode, K2Configuration.FillType.OnlyMissing,
                                                    ref xmlNode, sqlCon, m_Logger, out bool bPrivacyApplied, null, false);
                                                //
                                                if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                                    K2Configuration.FillWebFragments(sCode, true, bNewCfg, bNFS, out bNamesUpdated, sVersion,
                                                        dtTBModified, out bFragmentsDisabled, ref xmlNode, ref lstModules,
                                                        sqlCon, m_Logger);
                                                // As in GetConfiguration, the web and desk fills are
                                                // independent ifs. A request with both runs both
                                                // calls, and the desk call's out values replace
                                                // those from the web call.
                                                if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                                    K2Configuration.FillDeskModules(sCode, true, bNewCfg, bNFS, out bNamesUpdated, sVersion,
                                                        dtTBModified, out bFragmentsDisabled, ref xmlNode, ref lstModules,
                                                        sqlCon, m_Logger);
                                                // Verify if versions has to be disabled
                                                if (bFragmentsDisabled)
                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                        K2Translate.badVersion(sVersion, sCode));
                                                // Verify if installaed options has to be disabled
                                                if (bNamesUpdated)
                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                        K2Translate.badOptions(sCode));
                                                //
                                                K2Configuration.FillHostAddresses(sCode, K2Configuration.FillType.OnlyMissing, false, ref xmlNode,
                                                    sqlCon, m_Logger);
                                                // The host and company fills here pass OnlyMissing,
                                                // and the host call passes false where the read-only
                                                // action passes true.
                                                K2Configuration.FillCompanyDatabases(sCode, K2Configuration.FillType.OnlyMissing, ref xmlNode,
                                                    sqlCon, m_Logger);
                                            }
                                            //
                                            // If new version and/or options are disabled don't update
                                            if (!(bFragmentsDisabled || bNamesUpdated))
                                            {
                                                // The lists are reselected because the fill calls
                                                // above can add entries to the node. The lists
                                                // captured earlier hold only what the caller sent,
                                                // so writing from them would drop the merged
                                                // database data.
                                                nlUserInfo = xmlNode.SelectNodes("User/Info");
                                                nlUserHosts = xmlNode.SelectNodes("Hosts/Address");
                                                nlCompanies = xmlNode.SelectNodes("Companies/Database");
                                                // Assume this process is successful
                                                bool bOK = true;
                                                // Gets now
                                                DateTime dtUpdate;
                                                dtUpdate = DateTime.Now;
                                                // Milliseconds are removed so that dtUpdate matches,
                                                // to the second, the text written in the sortable
                                                // "s" format, which has no fraction. The same value
                                                // goes to the ping and update helpers, so every row
                                                // touched by this request shares one timestamp. For
                                                // example, 10:15:30.437 becomes 10:15:30.000.
                                                dtUpdate = dtUpdate.AddMilliseconds(0 - dtUpdate.Millisecond);
                                                //
                                                // Insert new configuration
                                                // BTW (strangely) you can have a new Configuration with old Fragments coming from another TB, that is other systems
                                                // i.e. cached configuration when DB was empty ;)
                                                if (bNewCfg)
                                                {
                                                    // Set new guid
                                                    Guid newguid = Guid.NewGuid();
                                                    // The new code is the GUID in its default hyphenated
                                                    // form, upper-cased, shaped like
                                                    // XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX. It replaces
                                                    // the empty or looked-up sCode and is used for every
                                                    // later write and for the answer.
                                                    sCode = newguid.ToString().ToUpper();
                                                    // Only the code and the service are passed as
                                                    // parameters. NFS becomes the literal 1 or 0, the
                                                    // limits are formatted with the invariant culture,
                                                    // both time columns get dtUpdate in sortable form,
                                                    // and the ID columns get -1. The two validity
                                                    // columns, which VerifyConfiguration later reads to
                                                    // compute an expiry, start at 150 and 350. The
                                                    // remaining web and desk columns get fixed literals.
                                                    string sSQL = "INSERT INTO EB_Configurations ([ConfigurationGUID], [NFS], " +
                                                        "[MaxHosts], [MaxCompanies], [ConfigurationValidityMinH], [ConfigurationValidityMaxH], " +
                                                        "[TBCreated], [TBModified], [TBCreatedID], [TBModifiedID], " +
                                                        "[IsDisabled], [DisableReason], " +
                                                        "[WebInstance], [WebSubscription], [WebCustomer], [WebDealer], [WebVersion], [WebMaxRelease], " +
                                                        "[DeskConfiguration], [DeskCustomer], [DeskDealer], [DeskServerSerial], [DeskVersion], [DeskMaxRelease], " +
                                                        "[PingService], [Annotations]) " +
                                                        "VALUES(@Code, " + (bNFS ? "1" : "0") + ", " +
                                                        nMaxHosts.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + ", " +
                                                        nMaxCompanies.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + ", 150, 350, '" +
                                                        dtUpdate.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '" +
                                                        dtUpdate.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', -1, -1, " +
                                                        "'0', '', '', '', '', '', '', " +
                                                        "'17991231', '', '', '', '', '', " +
                                                        "'17991231', " +
                                                        "@PingService, " +
                                                        "'')";
                                                    try
                                                    {
                                                        SqlCommand sqlCmd = new(sSQL, sqlCon);
                                                        sqlCmd.Parameters.AddWithValue("@Code", sCode);
                                                        sqlCmd.Parameters.AddWithValue("@PingService", Service);
                                                        // Exactly one affected row counts as success. Any
                                                        // other count, or any exception, clears bOK and
                                                        // stops every later write.
                                                        if (sqlCmd.ExecuteNonQuery() != 1)
                                                        {
                                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                                K2Translate.newCfgFailed(sCode));
                                                            bOK = false;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(UpdateConfiguration), ex);
                                                        bOK = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // Update
                                                    string sSQL = "UPDATE [EB_Configurations] SET [TBModified]='" + dtUpdate.ToString("s",
                                                        System.Globalization.DateTimeFormatInfo.InvariantInfo) +
                                                        "', [TBModifiedID]=-1, [PingService]=@PingService" +
                                                        (!string.IsNullOrWhiteSpace(sVersion) ?
                                                            (!string.IsNullOrWhiteSpace(sWebCustomer) ?
                                                                ", [WebVersion]=@Version " : (!string.IsNullOrWhiteSpace(sDeskSerial) ?
                                                                    ", [DeskVersion]=@Version " : " "))
                                                            : " ") +
                                                        "WHERE [ConfigurationGUID]=@Code";
                                                    // The statement sets the modification time and the
                                                    // service, and adds a version column only when a
                                                    // version was sent: WebVersion for a web customer,
                                                    // else DeskVersion for a desk serial, else none. For
                                                    // example, with a version and a web customer the SET
                                                    // list ends with , [WebVersion]=@Version, while a
                                                    // request using only module serials never touches a
                                                    // version column. @Version is added as a parameter
                                                    // in every case.
                                                    try
                                                    {
                                                        SqlCommand sqlCmd = new(sSQL, sqlCon);
                                                        sqlCmd.Parameters.AddWithValue("@PingService", Service);
                                                        sqlCmd.Parameters.AddWithValue("@Version", sVersion);
                                                        sqlCmd.Parameters.AddWithValue("@Code", sCode);
                                                        // Only one affected row counts as success. Zero
                                                        // rows, for example when no row has this code, logs
                                                        // updateCfgFailed and skips the remaining steps.
                                                        if (sqlCmd.ExecuteNonQuery() != 1)
                                                        {
                                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                                K2Translate.updateCfgFailed(sCode));
                                                            bOK = false;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(UpdateConfiguration), ex);
                                                        bOK = false;
                                                    }
                                                }
                                                // From here the writes form a chain: fragment ping,
                                                // user info, hosts, companies. Each step runs only
                                                // if every earlier step left bOK true, so a failure
                                                // partway through stops the later writes without
                                                // undoing the earlier ones.
                                                if (bOK)
                                                {
                                                    if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                                    {
                                                        // The fragment write follows the code-source
                                                        // precedence: web fragments for a web customer, desk
                                                        // modules for a desk serial, otherwise UpdateSerials
                                                        // for the module list. The third argument is true
                                                        // here, where VerifyConfiguration passes false.
                                                        bOK = K2Configuration.PingWebFragments(sCode, bNFS, true,
                                                            dtUpdate, lstModules, sqlCon, m_Logger);
                                                        if (!bOK)
                                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                                K2Translate.pingFagmentsFailed());
                                                    }
                                                    else if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                                    {
                                                        bOK = K2Configuration.PingDeskModules(sCode, bNFS, true,
                                                            dtUpdate, lstModules, sqlCon, m_Logger);
                                                        if (!bOK)
                                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                                K2Translate.pingModulesFailed());
                                                    }
                                                    else
                                                        K2Configuration.UpdateSerials(sCode, dtUpdate,
                                                            lstModules, sqlCon, m_Logger);
                                                }
                                                if (bOK)
                                                {
                                                    // nlUserInfo is the reselected list, so user info
                                                    // merged from the database by FillUserInfo is
                                                    // written back together with what the caller sent.
                                                    bOK = K2Configuration.UpdateUserInfo(sCode, dtUpdate, nlUserInfo, sqlCon, m_Logger);
                                                    if (!bOK)
                                                        K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                            K2Translate.pingInfoFailed());
                                                }
                                                if (bOK)
                                                {
                                                    // UpdateHostAddresses reports the host it settled on
                                                    // through sHost. On failure, an empty sHost adds a
                                                    // second log entry for the missing current host. On
                                                    // success, sHost becomes the host attribute of the
                                                    // answer.
                                                    bOK = K2Configuration.UpdateHostAddresses(sCode, dtUpdate, nlUserHosts, out sHost, sqlCon, m_Logger);
                                                    if (!bOK)
                                                    {
                                                        K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                            K2Translate.pingHostFailed());
                                                        if (string.IsNullOrWhiteSpace(sHost))
                                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                                K2Translate.noCurrentHost());
                                                    }
                                                }
                                                if (bOK)
                                                {
                                                    // Company databases follow the same contract as
                                                    // hosts. sCompany becomes the company attribute on
                                                    // success, and an empty sCompany after a failure
                                                    // adds the noCurrentCompany log entry.
                                                    bOK = K2Configuration.UpdateCompanyDatabases(sCode, dtUpdate, nlCompanies, out sCompany, sqlCon, m_Logger);
                                                    if (!bOK)
                                                    {
                                                        K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                            K2Translate.pingCompanyFailed());
                                                        if (string.IsNullOrWhiteSpace(sCompany))
                                                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                                K2Translate.noCurrentCompany());
                                                    }
                                                }
                                                //
                                                if (bOK)
                                                {
                                                    // Answer attributes are added only after every write
                                                    // succeeded. They return the version, the code (the
                                                    // new GUID for a fresh configuration), and the host
                                                    // and company chosen by the update helpers.
                                                    if (!string.IsNullOrWhiteSpace(sVersion))
                                                    {
                                                        XmlAttribute xmlAttNewVersion = xmlDocument.CreateAttribute("version");
                                                        xmlAttNewVersion.Value = sVersion;
                                                        xmlAttributes.Append(xmlAttNewVersion);
                                                    }
                                                    //
                                                    if (!string.IsNullOrWhiteSpace(sCode))
                                                    {
                                                        XmlAttribute xmlAttConfiguration = xmlDocument.CreateAttribute("code");
                                                        xmlAttConfiguration.Value = sCode;
                                                        xmlAttributes.Append(xmlAttConfiguration);
                                                    }
                                                    //
                                                    if (!string.IsNullOrWhiteSpace(sHost))
                                                    {
                                                        XmlAttribute xmlAttHost = xmlDocument.CreateAttribute("host");
                                                        xmlAttHost.Value = sHost;
                                                        xmlAttributes.Append(xmlAttHost);
                                                    }
                                                    //
                                                    if (!string.IsNullOrWhiteSpace(sCompany))
                                                    {
                                                        XmlAttribute xmlAttCompany = xmlDocument.CreateAttribute("company");
                                                        xmlAttCompany.Value = sCompany;
                                                        xmlAttributes.Append(xmlAttCompany);
                                                    }
                                                    //
                                                    if (xmlAnswer.DocumentElement is object)
                                                    {
                                                        // The whole enriched request node is encrypted into
                                                        // the root's text. A failure here is logged but does
                                                        // not stop the notification email, which depends
                                                        // only on bOK and the email settings.
                                                        try
                                                        { xmlAnswer.DocumentElement.InnerText = K2Crypt.EncryptNode(xmlNode, Token, null, m_Logger); }
                                                        catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(UpdateConfiguration), ex); }
                                                    }
                                                    // Inform of the new or updated configuration
                                                    if (m_Settings.email is object)
                                                    {
                                                        // GetMailInfo reads the notification preferences for
                                                        // the code through the still-open connection; the
                                                        // second argument is false here and true in
                                                        // VerifyConfiguration. Nothing from this block feeds
                                                        // back into sAnswer, which is built after the
                                                        // connection closes.
                                                        K2Configuration.GetMailInfo(sCode, false, sqlCon, m_Logger,
                                                            out string sNotifyDear, out string sNotifyName,
                                                            out string sTargetAddress, out string sNotifyAddress,
                                                            out bool bNotifyWhenNew, out bool bAttachDataIfMissing,
                                                            out bool bAttachDataSecureMode,
                                                            out bool bNotifyWhenUpdated,
                                                            out bool bRequiredPrivacyApplied, out bool bOptionalPrivacyApplied,
                                                            out bool bAddOn, out bool bCheckInsteadUpdate);
                                                        // A mail is built only when at least one recipient
                                                        // kind is enabled. The send call passes the target
                                                        // address as the first recipient list only when
                                                        // bNotifyWhenNew is set, and the notify address as
                                                        // the second only when bNotifyWhenUpdated is set, so
                                                        // either list may be null.
                                                        if (bNotifyWhenNew | bNotifyWhenUpdated)
                                                        {
                                                            System.Text.StringBuilder sbSUBJECT = new(200);
                                                            // bAddOn picks the label passed to the subject and
                                                            // body texts. Further down, it also picks which EULA
                                                            // document is attached.
                                                            sbSUBJECT.Append(K2Translate.msUPDATE(bNFS, bAddOn ? "AddOns" : "4DDons", sCode));
                                                            System.Text.StringBuilder sbBODY = new(200);
                                                            // The greeting uses the notify name when one is
                                                            // present and falls back to the notify dear value
                                                            // otherwise.
                                                            sbBODY.AppendLine(K2Translate.mo_Dear(string.IsNullOrWhiteSpace(sNotifyName) ? sNotifyDear : sNotifyName));
                                                            sbBODY.AppendLine(K2Translate.moUPDATE(bNFS, bAddOn ? "AddOns" : "4DDons"));
                                                            sbBODY.AppendLine(K2Translate.mo_EULA());
                                                            if (bAttachDataIfMissing)
                                                                sbBODY.AppendLine(K2Translate.mo_Xml(bAttachDataSecureMode));
                                                            sbBODY.AppendLine();
                                                            sbBODY.AppendLine(K2Translate.mo_Privacy());
                                                            // The body lists the two privacy statements,
                                                            // numbered 1 and 2. Each is followed by a line
                                                            // reflecting its accepted flag from GetMailInfo.
                                                            sbBODY.AppendLine("1. '" + K2Translate.PrivacyRequiredStatement() + "'");
                                                            sbBODY.AppendLine(K2Translate.mo_Privacy(bRequiredPrivacyApplied, "1"));
                                                            sbBODY.AppendLine("2. '" + K2Translate.PrivacyOptionalStatement() + "'");
                                                            sbBODY.AppendLine(K2Translate.mo_Privacy(bOptionalPrivacyApplied, "2"));
                                                            sbBODY.AppendLine();
                                                            sbBODY.AppendLine(K2Translate.mo_Sincerely());
                                                            sbBODY.AppendLine();
                                                            sbBODY.AppendLine();
                                                            sbBODY.AppendLine(K2Translate.mo_Disclaim());
                                                            try
                                                            {
                                                                // 20120914 Avoid reusing attachments, add EULA
                                                                m_Settings.email.ClearAttachments();
                                                                // Exactly one EULA document is attached from a URL,
                                                                // chosen by bAddOn, before any data attachment.
                                                                if (bAddOn)
                                                                    m_Settings.email.AddAttachmentFromURL("https://www.vendor.example/AddOns/EULA_AddOns.pdf", "EULA_AddOns.pdf");
                                                                else
                                                                    m_Settings.email.AddAttachmentFromURL("https://www.vendor.example/4DDons/EULA_4DDons.pdf", "EULA_4DDons.pdf");
                                                                //
                                                                if (bAttachDataIfMissing)
                                                                {
                                                                    // The attachment name strips dashes and colons from
                                                                    // the sortable time, so a value shaped
                                                                    // yyyy-MM-ddTHH:mm:ss becomes CfgyyyyMMddTHHmmss.
                                                                    string sAttach = "Cfg" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace(":", "");
                                                                    // When bAttachDataSecureMode is true, the node
                                                                    // itself is attached under that name. Otherwise the
                                                                    // node is encrypted with the request token and
                                                                    // attached under a name with an Enc prefix, a token
                                                                    // suffix and a .dat extension. An encryption failure
                                                                    // is logged, and the mail goes out without that
                                                                    // attachment.
                                                                    if (bAttachDataSecureMode) // Clear file
                                                                        m_Settings.email.AddAttachment(xmlNode, sAttach);
                                                                    else
                                                                    {
                                                                        // Encrypt file 
                                                                        sAttach = "Enc" + sAttach + "-" + Token + ".dat";
                                                                        try
                                                                        { m_Settings.email.AddAttachment(K2Crypt.EncryptNode(xmlNode, Token, null, m_Logger), sAttach); }
                                                                        catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(UpdateConfiguration), ex); }
                                                                    }
                                                                }
                                                                // Send returns a task whose string result is a
                                                                // message for the caller of Send. The recipient
                                                                // arrays are created inline, one address each, and
                                                                // the remaining recipient and option slots are
                                                                // passed as null.
                                                                var willBeSend = m_Settings.email.Send(bNotifyWhenNew ? new string[] { sTargetAddress } : null, 
                                                                    bNotifyWhenUpdated ? new string[] { sNotifyAddress } : null, null,
                                                                    null, null, null,
                                                                    sbSUBJECT.ToString(), sbBODY.ToString(), null, m_Logger);
                                                                willBeSend.ConfigureAwait(false);
                                                                // Wait blocks this request until sending finishes.
                                                                // Any exception from the attachments or the send,
                                                                // including one wrapped by Wait, is caught below, so
                                                                // a mail problem never changes the answer that was
                                                                // already built.
                                                                willBeSend.Wait();
                                                                // 20151010 Just log it
                                                                if (!string.IsNullOrWhiteSpace(willBeSend.Result))
                                                                    K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                                                        willBeSend.Result);
                                                            }
                                                            catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(UpdateConfiguration), ex); }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                            K2Translate.cfgInvalid());
                                }
                                else
                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(UpdateConfiguration),
                                        K2Translate.cfgInvalid());
                                //
                                sqlCon.Close();
                            }
                        }
                        //
                        sAnswer = System.Web.HttpUtility.UrlEncode(xmlAnswer.OuterXml);
                    }
                }
            }
            //
            return sAnswer;
        }

        /// <summary>
        /// Sends an encrypted request to verify a provided valid token and an xml command.
        /// No DB update is done just 'Updated' is forced.
        /// </summary>
        /// <param name="Token">The token for encrypting and decypting with.</param>
        /// <param name="Service">The calling service name.</param>
        /// <param name="Request">The encrypted xml request.</param>
        /// <returns>The encrypted answer if the token was valide and decryptioon successful, the empty string otherwise.</returns>
        [HttpPost("verifyconfiguration")]
        public string VerifyConfiguration(string? Token, string? Service,
            [FromBody] string? Request)
        {
            // Update internal status
            string sAnswer = string.Empty;
            // Verification recomputes the code from the request's serials and requires it to match
            // the ID attribute. Only then does it stamp the last use, refresh the child rows and
            // compute an expiry. The encrypted reply here is a separate Configuration element
            // carrying Verified plus Expiry or Disabled, not the request node.
            if ((m_Settings is object)
                && (m_Settings.requests is object)
                && (m_Settings.requests.RemoteConfig is object))
            {
                // Service tagging matches UpdateConfiguration: API by default, " tk" when a token
                // is sent, " sn" for the module-serial lookup. The result is stored in
                // PingService.
                if (string.IsNullOrWhiteSpace(Service))
                    Service = "API";
                bool bValidToken;
                if (string.IsNullOrWhiteSpace(Token))
                {
                    // When no token is sent, the configured verifyconfiguration entry provides it.
                    // An empty result returns the empty string.
                    Token = HasValid(m_Settings.requests.RemoteConfig.verifyconfiguration,
                        "RemoteConfig.verifyconfiguration");
                    bValidToken = !string.IsNullOrWhiteSpace(Token);
                }
                else
                {
                    Service += " tk";
                    bValidToken = IsValid(Token, m_Settings.requests.RemoteConfig.verifyconfiguration,
                        "RemoteConfig.verifyconfiguration");
                }
                if (bValidToken)
                {
                    XmlDocument xmlAnswer = new();
                    if (xmlAnswer is object)
                    {
                        // The root name mirrors the settings entry and stays empty unless a
                        // matching code is verified.
                        xmlAnswer.AppendChild(xmlAnswer.CreateElement("RemoteConfig.verifyconfiguration"));
                        XmlNode? xmlNode = null;
                        try
                        { xmlNode = K2Crypt.DecryptRequest(System.Web.HttpUtility.UrlDecode(Request), Token, null, m_Logger); }
                        catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(VerifyConfiguration), ex); }
                        //
                        if (xmlNode is object)
                        {
                            // Only the attribute collection is needed, because the answer
                            // attributes go on a new element in the answer document, not on the
                            // request node.
                            XmlAttributeCollection? xmlAttributes = xmlNode.Attributes;
                            if ((xmlAttributes is object)
                                && (m_Settings.configsql is object))
                            {
                                // ID carries the code to check against the lookup. A missing or
                                // blank ID ends processing with the empty answer root.
                                XmlAttribute? xmlAttCode = xmlAttributes["ID"];
                                if ((xmlAttCode is object) && !string.IsNullOrWhiteSpace(xmlAttCode.Value))
                                {
                                    string sCodeToVerify = xmlAttCode.Value;
                                    //
                                    // Get the list of fragments
                                    XmlNodeList? nlUserInfo = xmlNode.SelectNodes("User/Info");
                                    XmlNodeList? nlUserHosts = xmlNode.SelectNodes("Hosts/Address");
                                    XmlNodeList? nlCompanies = xmlNode.SelectNodes("Companies/Database");
                                    bool bNFS = false;
                                    List<K2ModuleFragment>? lstModules = null;
                                    string sWebSerial = String.Empty, sWebCustomer = String.Empty, sDeskSerial = String.Empty;
                                    // This is the same acceptance test as in the other actions,
                                    // but here the connection is created only after it passes. A
                                    // rejected request neither opens a connection nor logs
                                    // cfgInvalid.
                                    if ((nlUserInfo is object) && (nlUserInfo.Count > 0) &&
                                        (nlUserHosts is object) && (nlUserHosts.Count > 0) &&
                                        (nlCompanies is object) && (nlCompanies.Count > 0) &&
                                        // Gets enabled fragments 
                                        K2Configuration.GetSerials(ref xmlNode, out lstModules, out sWebSerial, out sWebCustomer, out sDeskSerial, out bNFS) &&
                                        // Verify something found
                                        (((lstModules is object) && (lstModules.Count > 0)) ||
                                            !string.IsNullOrWhiteSpace(sDeskSerial) || !string.IsNullOrWhiteSpace(sWebCustomer)))
                                    {
                                        SqlConnection? sqlCon = m_Settings.configsql.NewSQLConnection(null, m_Logger);
                                        if (sqlCon is object)
                                        {
                                            // Open connection
                                            sqlCon.Open();
                                            //
                                            // Set the wished status
                                            string sVersion = string.Empty;
                                            XmlAttribute? xmlAttVersion = xmlAttributes["version"];
                                            if (xmlAttVersion is object)
                                                sVersion = xmlAttVersion.Value;
                                            //
                                            string sCode = string.Empty;
                                            // As elsewhere, the code comes from the web
                                            // subscription, else the desk key, else the module
                                            // serials, with the same out values for limits, NFS,
                                            // modification time and disable state.
                                            short nMaxHosts = 0; short nMaxCompanies = 0;
                                            bool bNewCfg = false, bDisabled = false, bVersion = false;
                                            bool bNamesUpdated = false;
                                            string sDisableReason = string.Empty;
                                            DateTime dtTBModified = DateTime.MinValue;
                                            // Gets the configuration code from status
                                            if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                                sCode = K2Configuration.GetConfigurationCodeFromWebSubscription(ref sWebSerial, sWebCustomer,
                                                    out bNFS, out nMaxHosts, out nMaxCompanies, out dtTBModified, out bDisabled, out sDisableReason,
                                                    sqlCon, m_Logger);
                                            else if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                                sCode = K2Configuration.GetConfigurationCodeFromConfigurationKey(sDeskSerial,
                                                    out bNFS, out nMaxHosts, out nMaxCompanies, out dtTBModified, out bDisabled, out sDisableReason,
                                                    sqlCon, m_Logger);
                                            else if (lstModules is object)
                                            {
                                                // Right after this lookup, the code must equal ID
                                                // exactly and must not be a new configuration. The
                                                // == test is ordinal, so an ID differing only in
                                                // letter case from the stored upper-case GUID fails.
                                                // A mismatch skips everything below and leaves the
                                                // answer root empty.
                                                Service += " sn";
                                                sCode = K2Configuration.oldGetConfigurationCodeFromSerials(lstModules, bNFS,
                                                    out bNewCfg, out nMaxHosts, out nMaxCompanies,
                                                    out bDisabled, out sDisableReason, sqlCon, m_Logger);
                                            }
                                            //
                                            if ((sCode == sCodeToVerify) && !bNewCfg)
                                            {
                                                // Retrieve the shared Disabled status
                                                // Fill subscriptions, Web modules History and others otherwise
                                                if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                                    K2Configuration.FillWebFragments(sCode, false, false, bNFS, out bNamesUpdated, sVersion,
                                                        dtTBModified, out bVersion,
                                                        ref xmlNode, ref lstModules, sqlCon, m_Logger);
                                                else if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                                    K2Configuration.FillDeskModules(sCode, false, false, bNFS, out bNamesUpdated, sVersion,
                                                        dtTBModified, out bVersion,
                                                        ref xmlNode, ref lstModules, sqlCon, m_Logger);
                                                // Verify if versions has to be disabled
                                                if (bVersion)
                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                        K2Translate.badVersion(sVersion, sCode));
                                                // Verify if installaed options has to be disabled
                                                if (bNamesUpdated)
                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                        K2Translate.badOptions(sCode));
                                                // Fill user info and HostAddresses and CompanyDatabases
                                                // No Privacy check, so treat as all, it will always be updated
                                                // 20230201, P.S. Except for financial components
                                                K2Configuration.FillUserInfo(sCodeToVerify, K2Configuration.FillType.All, ref xmlNode,
                                                    sqlCon, m_Logger, out bool bPrivacyApplied,
                                                    new System.Collections.Specialized.StringCollection() { "COMPANY", "FISCALCODE", "VATNUMBER", "COUNTRY" },
                                                    false);
                                                // Unlike the update action, the fragment fill above
                                                // is an else-if, so only one source is filled. User
                                                // info, hosts and companies are then filled with
                                                // FillType.All under the code from ID. FillUserInfo
                                                // also receives a fixed collection of four field
                                                // names, and its privacy result decides below
                                                // whether anything is written.
                                                K2Configuration.FillHostAddresses(sCodeToVerify, K2Configuration.FillType.All, true, ref xmlNode,
                                                    sqlCon, m_Logger);
                                                K2Configuration.FillCompanyDatabases(sCodeToVerify, K2Configuration.FillType.All, ref xmlNode,
                                                    sqlCon, m_Logger);
                                                // Get the list of fragments
                                                nlUserInfo = xmlNode.SelectNodes("User/Info");
                                                // The lists are reselected so that entries added by
                                                // the fills are counted in the limit checks and
                                                // written by the helpers below.
                                                nlUserHosts = xmlNode.SelectNodes("Hosts/Address");
                                                nlCompanies = xmlNode.SelectNodes("Companies/Database");
                                                // Assume verification is successful
                                                bool bVerified = !bVersion && !bNamesUpdated;
                                                // Prepare for expiry date
                                                DateTime dtNow = DateTime.Now;
                                                // Milliseconds are dropped so that dtNow equals its
                                                // sortable-format text. bVerified starts false if a
                                                // version or options check failed, and no later step
                                                // can turn it back to true.
                                                dtNow = dtNow.AddMilliseconds(0 - dtNow.Millisecond);
                                                // dtExpiry starts at dtNow and changes only if the
                                                // validity columns are read below. If privacy was
                                                // applied, the configuration is disabled, or hosts
                                                // or companies exceed a non-negative limit, no row
                                                // is written, bVerified keeps its starting value and
                                                // dtExpiry stays at dtNow.
                                                DateTime dtExpiry = dtNow;
                                                //
                                                // If disabled don't update
                                                if (!bPrivacyApplied && !bDisabled && (nlUserHosts is object))
                                                {
                                                    // Verify hosts
                                                    if ((nlUserHosts.Count <= nMaxHosts) || (nMaxHosts < 0))
                                                    {
                                                        // Verify companies and add them too if necessary
                                                        if ((nlCompanies is object)
                                                            && ((nlCompanies.Count <= nMaxCompanies) || (nMaxCompanies < 0)))
                                                        {
                                                            // Update this LAST USE TB in status
                                                            string sSQL = "UPDATE [EB_Configurations] SET [TBModified]='" + dtNow.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) +
                                                                "', [TBModifiedID]=-1, [PingService]=@PingService" +
                                                                " WHERE [ConfigurationGUID]=@Code";
                                                            // Exactly one affected row is required. The &= keeps
                                                            // an earlier version or options failure in place.
                                                            try
                                                            {
                                                                SqlCommand sqlCmd = new(sSQL, sqlCon);
                                                                sqlCmd.Parameters.AddWithValue("@PingService", Service);
                                                                sqlCmd.Parameters.AddWithValue("@Code", sCodeToVerify);
                                                                bVerified &= (sqlCmd.ExecuteNonQuery() == 1);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(VerifyConfiguration), ex);
                                                                bVerified = false;
                                                            }
                                                            //
                                                            if (!string.IsNullOrWhiteSpace(sWebCustomer))
                                                            {
                                                                // Fragment pings follow the code-source precedence
                                                                // and pass false where the update action passes
                                                                // true. Each failure is logged and ANDed into
                                                                // bVerified while the later steps still run. Module
                                                                // serials use PingSerials, whose result is ANDed in
                                                                // without a log entry.
                                                                bool bWebVerified = K2Configuration.PingWebFragments(sCodeToVerify, bNFS, false, dtNow,
                                                                    lstModules, sqlCon, m_Logger);
                                                                if (!bWebVerified)
                                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                                        K2Translate.pingFagmentsFailed());
                                                                bVerified &= bWebVerified;
                                                            }
                                                            else if (!string.IsNullOrWhiteSpace(sDeskSerial))
                                                            {
                                                                bool bWebVerified = K2Configuration.PingDeskModules(sCodeToVerify, bNFS, false, dtNow,
                                                                    lstModules, sqlCon, m_Logger);
                                                                if (!bWebVerified)
                                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                                        K2Translate.pingModulesFailed());
                                                                bVerified &= bWebVerified;
                                                            }
                                                            else
                                                                bVerified &= K2Configuration.PingSerials(sCodeToVerify, dtNow, lstModules, sqlCon, m_Logger);
                                                            //
                                                            if (bVerified)
                                                            {
                                                                // UpdateUserInfo assigns bVerified rather than
                                                                // ANDing it. It runs only when bVerified is already
                                                                // true, so the outcome is the same.
                                                                bVerified = K2Configuration.UpdateUserInfo(sCodeToVerify, dtNow, nlUserInfo, sqlCon, m_Logger);
                                                                if (!bVerified)
                                                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                                        K2Translate.pingInfoFailed());
                                                            }
                                                            if (bVerified)
                                                            {
                                                                // VerifyHostAddresses returns an empty string for
                                                                // success, null for a failure without a message, or
                                                                // a message that is logged. Null or any non-empty
                                                                // string clears bVerified. For example, a returned
                                                                // message M fails verification and logs M, while
                                                                // null fails it with no log.
                                                                string sHost = K2Configuration.VerifyHostAddresses(sCodeToVerify, dtNow, nlUserHosts,
                                                                    sqlCon, m_Logger);
                                                                if ((sHost is null) || (sHost != string.Empty))
                                                                {
                                                                    bVerified = false;
                                                                    if (!string.IsNullOrWhiteSpace(sHost))
                                                                        K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                                            sHost);
                                                                }
                                                            }
                                                            if (bVerified)
                                                            {
                                                                // Company databases use the same return contract as
                                                                // hosts: empty passes, null fails silently, and any
                                                                // other text fails and is logged.
                                                                string sCompany = K2Configuration.VerifyCompanyDatabases(sCodeToVerify, dtNow, nlCompanies,
                                                                    sqlCon, m_Logger);
                                                                if ((sCompany is null) || (sCompany != string.Empty))
                                                                {
                                                                    bVerified = false;
                                                                    if (!string.IsNullOrWhiteSpace(sCompany))
                                                                        K2ServiceLog.LogError(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                                            sCompany);
                                                                }
                                                            }
                                                            // 20201130 Update expiration in any case
                                                            {
                                                                // The expiry lookup runs whether or not the earlier
                                                                // steps succeeded, but only inside the within-limits
                                                                // block. Both validity values must be non-null; they
                                                                // are read as Int16 and turned into dtExpiry by
                                                                // GetNewExpiry. Otherwise, or when no row is found,
                                                                // dtExpiry stays at dtNow and bVerified is
                                                                // unchanged.
                                                                string sSQL1 = "SELECT [ConfigurationValidityMinH], [ConfigurationValidityMaxH] FROM [EB_Configurations] " +
                                                                    "WHERE [ConfigurationGUID]=@Code";
                                                                SqlDataReader? sqlRead = null;
                                                                try
                                                                {
                                                                    SqlCommand sqlCmd = new(sSQL1, sqlCon);
                                                                    sqlCmd.Parameters.AddWithValue("@Code", sCodeToVerify);
                                                                    sqlRead = sqlCmd.ExecuteReader();
                                                                    if (sqlRead.Read())
                                                                    {
                                                                        if (!(sqlRead.IsDBNull(0) || sqlRead.IsDBNull(1)))
                                                                            dtExpiry = K2Configuration.GetNewExpiry(sqlRead.GetInt16(0), sqlRead.GetInt16(1));
                                                                    }
                                                                    //
                                                                    sqlRead.Close();
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(VerifyConfiguration), ex);
                                                                    // On an exception the reader is closed if it was
                                                                    // opened, and verification is marked failed.
                                                                    if ((sqlRead is object) && !sqlRead.IsClosed)
                                                                        sqlRead.Close();
                                                                    // Since it failed, not verified, to be tried again later
                                                                    bVerified = false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Add Verified to requesor
                                                XmlElement xmlAnswetConfig = xmlAnswer.CreateElement("Configuration");
                                                // The Configuration element is created in the answer
                                                // document and appended to its root. Verified then
                                                // holds bVerified as True or False.
                                                if (xmlAnswer.DocumentElement is object)
                                                    xmlAnswer.DocumentElement.AppendChild(xmlAnswetConfig);
                                                XmlAttribute xmlAttVerified = xmlAnswer.CreateAttribute("Verified");
                                                xmlAnswetConfig.Attributes.Append(xmlAttVerified);
                                                xmlAttVerified.Value = bVerified.ToString();
                                                //
                                                if (bVerified)
                                                {
                                                    // Expiry is sent only on success, in sortable
                                                    // invariant form without fraction, shaped
                                                    // yyyy-MM-ddTHH:mm:ss.
                                                    XmlAttribute xmlAttExpiry = xmlAnswer.CreateAttribute("Expiry");
                                                    xmlAnswetConfig.Attributes.Append(xmlAttExpiry);
                                                    xmlAttExpiry.Value = dtExpiry.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                                }
                                                else if (bDisabled | bVersion | bNamesUpdated)
                                                {
                                                    // When verification fails, Disabled is added only if
                                                    // a disable, version or options flag was raised. A
                                                    // failed write or ping alone yields Verified=False
                                                    // with neither Expiry nor Disabled. The message
                                                    // follows the GetConfiguration order: version,
                                                    // options, generated disabled text, or else the
                                                    // stored reason.
                                                    XmlAttribute xmlAttDisabled = xmlAnswer.CreateAttribute("Disabled");
                                                    xmlAnswetConfig.Attributes.Append(xmlAttDisabled);
                                                    if (string.IsNullOrWhiteSpace(sDisableReason) | bVersion | bNamesUpdated)
                                                    {
                                                        if (bVersion)
                                                            xmlAttDisabled.Value = K2Translate.badVersion(sVersion, sCode);
                                                        else if (bNamesUpdated)
                                                            xmlAttDisabled.Value = K2Translate.badOptions(sCode);
                                                        else
                                                            xmlAttDisabled.Value = K2Translate.cfgDisabled(sCode);
                                                    }
                                                    else
                                                        xmlAttDisabled.Value = sDisableReason;
                                                }
                                                //
                                                if (xmlAnswer.DocumentElement is object)
                                                {
                                                    // Only the Configuration element is encrypted.
                                                    // Assigning the root's InnerText replaces the
                                                    // appended child, so the root ends up holding only
                                                    // the encrypted text.
                                                    try
                                                    { xmlAnswer.DocumentElement.InnerText = K2Crypt.EncryptNode(xmlAnswetConfig, Token, null, m_Logger); }
                                                    catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(VerifyConfiguration), ex); }
                                                }
                                                // Inform of the new or updated configuration
                                                if (m_Settings.email is object)
                                                {
                                                    // Preferences are read with true here. A mail
                                                    // follows every matched verification, successful or
                                                    // not, whenever either notification flag is set,
                                                    // even when the last-use update was skipped.
                                                    K2Configuration.GetMailInfo(sCodeToVerify, true, sqlCon, m_Logger,
                                                        out string sNotifyDear, out string sNotifyName,
                                                        out string sTargetAddress, out string sNotifyAddress,
                                                        out bool bNotifyWhenNew, out bool bAttachDataIfMissing,
                                                        out bool bAttachDataSecureMode,
                                                        out bool bNotifyWhenUpdated,
                                                        out bool bRequiredPrivacyApplied, out bool bOptionalPrivacyApplied,
                                                        out bool bAddOn, out bool bCheckInsteadUpdate);
                                                    if (bNotifyWhenNew | bNotifyWhenUpdated)
                                                    {
                                                        System.Text.StringBuilder sbSUBJECT = new(200);
                                                        // A failed verification prefixes the subject with
                                                        // the msPING_Failed text. It also adds the
                                                        // moPING_Failed paragraph to the body below.
                                                        if (!bVerified)
                                                            sbSUBJECT.Append(K2Translate.msPING_Failed() + " ");
                                                        sbSUBJECT.Append(K2Translate.msPING(bNFS, bAddOn ? "AddOns" : "4DDons", sCodeToVerify));
                                                        System.Text.StringBuilder sbBODY = new(200);
                                                        sbBODY.AppendLine(K2Translate.mo_Dear(string.IsNullOrWhiteSpace(sNotifyName) ? sNotifyDear : sNotifyName));
                                                        // Append leaves this line open. The first of the
                                                        // following blocks to run closes it with an empty
                                                        // AppendLine before adding its own text.
                                                        sbBODY.Append(K2Translate.moPING(bNFS, bAddOn ? "AddOns" : "4DDons"));
                                                        if (!bVerified)
                                                        {
                                                            sbBODY.AppendLine();
                                                            sbBODY.AppendLine(K2Translate.moPING_Failed());
                                                        }
                                                        if (bAttachDataIfMissing)
                                                        {
                                                            sbBODY.AppendLine();
                                                            sbBODY.AppendLine(K2Translate.mo_Xml(bAttachDataSecureMode));
                                                        }
                                                        sbBODY.AppendLine();
                                                        sbBODY.AppendLine(K2Translate.mo_Sincerely());
                                                        try
                                                        {
                                                            // 20120914 Avoid reusing attachments
                                                            m_Settings.email.ClearAttachments();
                                                            if (bAttachDataIfMissing)
                                                            {
                                                                // The attachment name is built as in
                                                                // UpdateConfiguration: the sortable time without
                                                                // dashes or colons, behind a Cfg prefix.
                                                                string sAttach = "Cfg" + DateTime.Now.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo).Replace("-", "").Replace(":", "");
                                                                if (bAttachDataSecureMode) // Clear file
                                                                    m_Settings.email.AddAttachment(xmlNode, sAttach);
                                                                else
                                                                {
                                                                    // Encrypt file 
                                                                    sAttach = "Enc" + sAttach + "-" + Token + ".dat";
                                                                    try
                                                                    { m_Settings.email.AddAttachment(K2Crypt.EncryptNode(xmlNode, Token, null, m_Logger), sAttach); }
                                                                    catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(VerifyConfiguration), ex); }
                                                                }
                                                            }
                                                            //
                                                            var willBeSend = m_Settings.email.Send(bNotifyWhenNew ? new string[] { sTargetAddress } : null,
                                                                bNotifyWhenUpdated ? new string[] { sNotifyAddress } : null, null,
                                                                null, null, null,
                                                                sbSUBJECT.ToString(), sbBODY.ToString(), null, m_Logger);
                                                            willBeSend.ConfigureAwait(false);
                                                            // Waiting blocks the request until the send task
                                                            // completes, and a non-empty result is logged as a
                                                            // warning. The connection stays open during sending
                                                            // and is closed after this block.
                                                            willBeSend.Wait();
                                                            // 20151010 Just log it
                                                            if (!string.IsNullOrWhiteSpace(willBeSend.Result))
                                                                K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, nameof(VerifyConfiguration),
                                                                    willBeSend.Result);
                                                        }
                                                        catch (Exception ex) { K2ServiceLog.LogException(null, m_Logger, GetType().Name, nameof(VerifyConfiguration), ex); }
                                                    }
                                                }
                                            }
                                            //
                                            sqlCon.Close();
                                        }
                                    }
                                }
                            }
                        }
                        //
                        sAnswer = System.Web.HttpUtility.UrlEncode(xmlAnswer.OuterXml);
                    }
                }
            }
            //
            return sAnswer;
        }
    }
}
