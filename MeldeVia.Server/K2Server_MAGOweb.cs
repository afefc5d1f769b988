/*
 * Checks a MAGO web/cloud configuration with a remote verification call and writes the outcome
 * back into the configuration XML. CheckConfiguration first has GetConfigurationToBeChecked
 * rebuild the document: it copies the Code, Host and Company values, clears the root and fills it
 * with the user XML, the fragment files found under the applications folder, this machine's IPv4
 * addresses and one company entry. That document goes to the base class VerifyConfiguration; its
 * reply, or its absence, decides the Verified, Disabled, Expiry and OffLine attributes stamped
 * onto the Code element of the original configuration, whose root XML is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using System.Threading.Tasks;

namespace MeldeVia.Server
{
    public class K2Server_MAGOweb : K2Server
    {

        public override bool IsM4GO()
        {
            return false;
        }

        /// <summary>
        /// Token is filled by the base constructor, which receives false as the M4GO flag.
        /// </summary>
        public K2Server_MAGOweb(string MAGOHost, string MAGOInstance, int TimeoutMinutes, out string Token)
            : base(MAGOHost, MAGOInstance, false, TimeoutMinutes, out Token)
        {

        }

        public override Task<IEnumerable<K2Info>> GetUser(string Token)
        {
            base.LastErrorMsg = "MAGO web/cloud has no user info configuration file!";
            return null;
        }

        /// <summary>
        /// Returns null when the configuration lacks a Code, Host or Company element or any of them
        /// has a blank Value attribute; otherwise returns the rebuilt document, whose root keeps
        /// its name. Configuration and User must be well-formed XML, or LoadXml and InnerXml throw
        /// XmlException.
        /// </summary>
        private XmlDocument GetConfigurationToBeChecked(string Configuration, string User, string ApplicationsFolder)
        {
            XmlDocument retVal = new XmlDocument();

            retVal.LoadXml(Configuration);

            // Never changed afterwards, so the expiry attribute written below always holds
            // DateTime.MinValue.
            DateTime expiry = DateTime.MinValue;

            // SelectSingleNode takes the first match, so extra Code, Host or Company elements are
            // ignored.
            XmlNode code = retVal.SelectSingleNode("Configuration/Code");
            XmlNode host = retVal.SelectSingleNode("Configuration/Host");
            XmlNode company = retVal.SelectSingleNode("Configuration/Company");
            // If any of the three elements is missing, control falls through to return null.
            if (code != null && host != null && company != null)
            {
                // Walks backwards so removing a node does not shift the index of nodes still to be
                // visited; only text and CDATA directly under the root are dropped.
                for (int i = retVal.DocumentElement.ChildNodes.Count - 1; i >= 0; i--)
                {
                    XmlNode n = retVal.DocumentElement.ChildNodes[i];
                    if (n.NodeType == XmlNodeType.Text || n.NodeType == XmlNodeType.CDATA)
                        retVal.DocumentElement.RemoveChild(n);
                }

                if (code.Attributes["Value"] != null && !String.IsNullOrWhiteSpace(code.Attributes["Value"].Value) &&
                    host.Attributes["Value"] != null && !String.IsNullOrWhiteSpace(host.Attributes["Value"].Value) &&
                    company.Attributes["Value"] != null && !String.IsNullOrWhiteSpace(company.Attributes["Value"].Value))
                {
                    DateTime codeexpiry = expiry;
                    string codeid = code.Attributes["Value"].Value;
                    // Optional attributes such as Version, M4GOhost and the company details
                    // default to empty strings, so a missing source attribute still produces its
                    // target attribute, just with an empty value.
                    string codeversion = String.Empty;
                    if (code.Attributes["Version"] != null)
                        codeversion = code.Attributes["Version"].Value;
                    string hostid = host.Attributes["Value"].Value;
                    string hostM4host = String.Empty;
                    string hostM4instance = String.Empty;
                    if (host.Attributes["M4GOhost"] != null)
                        hostM4host = host.Attributes["M4GOhost"].Value;
                    if (host.Attributes["M4GOinstance"] != null)
                        hostM4instance = host.Attributes["M4GOinstance"].Value;
                    string companyid = company.Attributes["Value"].Value;
                    string companyserver = "";
                    string companysql = "";
                    string companyname = "";
                    string companydb = "";
                    string companydesc = "";
                    string companytaxid = "";
                    string companyfiscalcode = "";
                    if (company.Attributes["DBServer"] != null)
                        companyserver = company.Attributes["DBServer"].Value;
                    if (company.Attributes["Company"] != null)
                        companysql = company.Attributes["Company"].Value;
                    if (company.Attributes["DBName"] != null)
                        companyname = company.Attributes["DBName"].Value;
                    if (company.Attributes["CompanyName"] != null)
                        companydesc = company.Attributes["CompanyName"].Value;
                    if (company.Attributes["TaxIdNumber"] != null)
                        companytaxid = company.Attributes["TaxIdNumber"].Value;
                    if (company.Attributes["FiscalCode"] != null)
                        companyfiscalcode = company.Attributes["FiscalCode"].Value;

                    // RemoveAll clears both the children and the attributes of the root, which is
                    // why every value needed later was copied into locals first.
                    retVal.DocumentElement.RemoveAll();

                    XmlAttribute appID = retVal.CreateAttribute("ID");
                    retVal.DocumentElement.Attributes.Append(appID);
                    appID.Value = codeid;
                    XmlAttribute appVersion = retVal.CreateAttribute("version");
                    retVal.DocumentElement.Attributes.Append(appVersion);
                    appVersion.Value = codeversion;
                    XmlAttribute appExpiry = retVal.CreateAttribute("expiry");
                    retVal.DocumentElement.Attributes.Append(appExpiry);
                    // The "s" pattern with invariant info gives a culture-independent sortable
                    // date-time text.
                    appExpiry.Value = codeexpiry.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    //
                    // user <----------------------------
                    //
                    XmlDocumentFragment userFragment = retVal.CreateDocumentFragment();
                    // The user XML is parsed in the context of this document and all its top-level
                    // nodes become children of the root, so it may hold several elements.
                    userFragment.InnerXml = User;
                    retVal.DocumentElement.AppendChild(userFragment);
                    //
                    // fragments <----------------------------
                    //
                    XmlElement fragments = retVal.CreateElement("Modules");
                    retVal.DocumentElement.AppendChild(fragments);
                    // ApplicationsFolder must not be null; a trailing backslash is added if
                    // missing, so "Apps" and "Apps\" both lead to "Apps\UPie\Fragments".
                    if (!ApplicationsFolder.EndsWith("\\"))
                        ApplicationsFolder += "\\";
                    // Only these five subfolders are searched; a subfolder without a Fragments
                    // folder is skipped without error.
                    string[] codints = { "ResKit2C", "UPie", "Express", "QnR", "TreasuryWeb" };
                    foreach (string codint in codints)
                    {
                        string foldername = ApplicationsFolder + codint + "\\Fragments";
                        if (Directory.Exists(foldername))
                        {
                            foreach (string fileName in Directory.EnumerateFiles(foldername, "*.xml"))
                            {
                                XmlNode app = retVal.CreateElement("Fragment");
                                fragments.AppendChild(app);
                                XmlAttribute appName = retVal.CreateAttribute("name");
                                // Each XML file adds a Fragment entry named by its upper-cased
                                // file name without extension, so orders.xml becomes ORDERS; the
                                // same file name in two folders gives two entries.
                                appName.Value = Path.GetFileNameWithoutExtension(fileName).ToUpper();
                                if (app.Attributes != null)
                                    app.Attributes.Append(appName);
                            }
                        }
                    }
                    //
                    // hosts <------------------------------
                    //
                    XmlElement addresses = retVal.CreateElement("Hosts");
                    retVal.DocumentElement.AppendChild(addresses);
                    // One Address element is written per IPv4 unicast address on every interface
                    // that is up and not loopback, so an interface with two IPv4 addresses yields
                    // two entries sharing a MAC.
                    foreach (System.Net.NetworkInformation.NetworkInterface nif in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (nif.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                            nif.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                        {
                            System.Net.NetworkInformation.IPInterfaceProperties ipProps = nif.GetIPProperties();
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in ipProps.UnicastAddresses)
                            {
                                if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    XmlElement address = retVal.CreateElement("Address");
                                    addresses.AppendChild(address);

                                    // Every entry repeats the configured host ID and the M4GO host
                                    // and instance, and marks itself current with bool.TrueString,
                                    // "True".
                                    XmlAttribute hostid1 = retVal.CreateAttribute("ID");
                                    address.Attributes.Append(hostid1);
                                    hostid1.Value = hostid;
                                    XmlAttribute hostname = retVal.CreateAttribute("name");
                                    address.Attributes.Append(hostname);
                                    // The machine's DNS host name, upper-cased, is the same for
                                    // all entries; the MAC comes from the interface.
                                    hostname.Value = Dns.GetHostName().ToUpper();
                                    XmlAttribute hostmac = retVal.CreateAttribute("MAC");
                                    address.Attributes.Append(hostmac);
                                    hostmac.Value = nif.GetPhysicalAddress().ToString().ToUpper();
                                    XmlAttribute hostCurrent = retVal.CreateAttribute("current");
                                    address.Attributes.Append(hostCurrent);
                                    hostCurrent.Value = bool.TrueString;
                                    XmlAttribute hostM4host1 = retVal.CreateAttribute("M4host");
                                    address.Attributes.Append(hostM4host1);
                                    hostM4host1.Value = hostM4host;
                                    XmlAttribute hostM4instance1 = retVal.CreateAttribute("M4instance");
                                    address.Attributes.Append(hostM4instance1);
                                    hostM4instance1.Value = hostM4instance;

                                    XmlAttribute hostipValue = retVal.CreateAttribute("IP");
                                    address.Attributes.Append(hostipValue);
                                    hostipValue.Value = ip.Address.ToString().ToUpper();
                                    XmlAttribute hostdnsSuffixValue = retVal.CreateAttribute("DNSsuffix");
                                    address.Attributes.Append(hostdnsSuffixValue);
                                    // DnsSuffix belongs to the interface, so every address on it
                                    // gets the same value.
                                    hostdnsSuffixValue.Value = ipProps.DnsSuffix.ToUpper();
                                }
                            }
                        }
                    }
                    //
                    // databases <----------------------------
                    //
                    XmlElement databases = retVal.CreateElement("Companies");
                    retVal.DocumentElement.AppendChild(databases);

                    // Exactly one Database entry describes the configured company.
                    XmlElement database = retVal.CreateElement("Database");
                    databases.AppendChild(database);

                    // Attribute names change on the way: DBServer becomes server, Company becomes
                    // company, DBName becomes name and CompanyName becomes companyname.
                    XmlAttribute dbCompanyid = retVal.CreateAttribute("ID");
                    database.Attributes.Append(dbCompanyid);
                    dbCompanyid.Value = companyid;
                    XmlAttribute dbSqlServer = retVal.CreateAttribute("server");
                    database.Attributes.Append(dbSqlServer);
                    dbSqlServer.Value = companyserver;
                    XmlAttribute dbSql = retVal.CreateAttribute("company");
                    database.Attributes.Append(dbSql);
                    dbSql.Value = companysql;
                    XmlAttribute dbCurrent = retVal.CreateAttribute("current");
                    database.Attributes.Append(dbCurrent);
                    dbCurrent.Value = bool.TrueString;
                    XmlAttribute dbName = retVal.CreateAttribute("name");
                    database.Attributes.Append(dbName);
                    dbName.Value = companyname;
                    XmlAttribute dbDescription = retVal.CreateAttribute("companyname");
                    database.Attributes.Append(dbDescription);
                    dbDescription.Value = companydesc;

                    // Tax id and fiscal code are copied unchanged, empty when absent.
                    XmlAttribute dbTaxId = retVal.CreateAttribute("taxidnumber");
                    database.Attributes.Append(dbTaxId);
                    dbTaxId.Value = companytaxid;
                    XmlAttribute dbFiscalCode = retVal.CreateAttribute("fiscalcode");
                    database.Attributes.Append(dbFiscalCode);
                    dbFiscalCode.Value = companyfiscalcode;

                    return retVal;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the original configuration's root XML with Code updated, or an empty string when
        /// the configuration cannot be rebuilt, the reply is neither verified nor disabled, or the
        /// original has no Configuration/Code element.
        /// </summary>
        public async override Task<string> CheckConfiguration(string ConfigurationXml, string UserXml, string ApplicationsFolder)
        {
            XmlDocument configurationToBeChecked = GetConfigurationToBeChecked(ConfigurationXml, UserXml, ApplicationsFolder);//addjust xml configuration utilizaded for verification check
            if (configurationToBeChecked != null)
            {
                //
                // prepare remote call to verify configuration: toggle on or off
                //
                bool Verified = false;
                // These defaults stand when the reply lacks an attribute: not verified, not
                // offline, no expiry, not disabled.
                bool OffLine = false;
                DateTime Expiry = DateTime.MinValue;
                string Disabled = String.Empty;
                string OffLineURLS = String.Empty;

                // A null reply is treated as the remote side being unreachable and handled in the
                // else branch below.
                XElement xResult = await base.VerifyConfiguration(configurationToBeChecked).ConfigureAwait(false);

                XmlDocument verifiedConfiguration = null;

                if (xResult != null)
                {
                    // On text that does not parse, TryParse leaves false or DateTime.MinValue;
                    // DateTime.TryParse follows the current culture.
                    if (xResult.Attribute("Verified") != null)
                        bool.TryParse(xResult.Attribute("Verified").Value, out Verified);
                    if (xResult.Attribute("Expiry") != null)
                        DateTime.TryParse(xResult.Attribute("Expiry").Value, out Expiry);
                    if (xResult.Attribute("Disabled") != null)
                        Disabled = xResult.Attribute("Disabled").Value;
                    // A reply that is neither verified nor disabled leaves verifiedConfiguration
                    // null, so the method returns an empty string.
                    if (Verified || !String.IsNullOrWhiteSpace(Disabled))
                    {
                        verifiedConfiguration = new XmlDocument();
                        // The original ConfigurationXml is reloaded, not the rebuilt document, so
                        // the returned XML keeps its original structure.
                        verifiedConfiguration.LoadXml(ConfigurationXml);
                    }
                }
                else
                {
                    // With no reply the configuration is still returned but marked offline, with
                    // Verified False and no Disabled or Expiry.
                    verifiedConfiguration = new XmlDocument();
                    verifiedConfiguration.LoadXml(ConfigurationXml);
                    OffLine = true;
                    OffLineURLS = remoteAPI.Scheme + "://" + remoteAPI.Host + ":" + remoteAPI.Port.ToString();
                }

                //
                // notify the web/cloud verify conclusion and recover the updated configuration!
                //
                if (verifiedConfiguration != null)
                {
                    XmlNode code = verifiedConfiguration.SelectSingleNode("Configuration/Code");
                    if (code != null)
                    {
                        // Each attribute is added when missing and then set, so an existing value
                        // is overwritten; Verified is always written as True or False.
                        if (code.Attributes["Verified"] == null)
                            code.Attributes.Append(verifiedConfiguration.CreateAttribute("Verified"));
                        if (code.Attributes["Verified"] != null)
                            code.Attributes["Verified"].Value = Verified.ToString();
                        // Disabled is copied from a non-blank reply value and otherwise removed.
                        if (!String.IsNullOrWhiteSpace(Disabled))
                        {
                            if (code.Attributes["Disabled"] == null)
                                code.Attributes.Append(verifiedConfiguration.CreateAttribute("Disabled"));
                            if (code.Attributes["Disabled"] != null)
                                code.Attributes["Disabled"].Value = Disabled;
                        }
                        else
                        {
                            if (code.Attributes["Disabled"] != null)
                                code.Attributes.Remove(code.Attributes["Disabled"]);
                        }
                        // DateTime.MinValue has year 1, so a missing or unparsable Expiry removes
                        // the attribute rather than writing it.
                        if (Expiry.Year >= 1900)
                        {
                            if (code.Attributes["Expiry"] == null)
                                code.Attributes.Append(verifiedConfiguration.CreateAttribute("Expiry"));
                            if (code.Attributes["Expiry"] != null)
                                code.Attributes["Expiry"].Value = Expiry.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                        }
                        else
                        {
                            if (code.Attributes["Expiry"] != null)
                                code.Attributes.Remove(code.Attributes["Expiry"]);
                        }
                        // Offline sets OffLine to True and stores the endpoint; online removes
                        // both.
                        if (OffLine)
                        {
                            if (code.Attributes["OffLine"] == null)
                                code.Attributes.Append(verifiedConfiguration.CreateAttribute("OffLine"));
                            if (code.Attributes["OffLine"] != null)
                                code.Attributes["OffLine"].Value = OffLine.ToString();
                            if (code.Attributes["OffLineURLS"] == null)
                                code.Attributes.Append(verifiedConfiguration.CreateAttribute("OffLineURLS"));
                            if (code.Attributes["OffLineURLS"] != null)
                                code.Attributes["OffLineURLS"].Value = OffLineURLS;
                        }
                        else
                        {
                            if (code.Attributes["OffLine"] != null)
                                code.Attributes.Remove(code.Attributes["OffLine"]);
                            if (code.Attributes["OffLineURLS"] != null)
                                code.Attributes.Remove(code.Attributes["OffLineURLS"]);
                            // A verified online reply also strips ClientToken, EscapeTo and
                            // ServerToken from Code.
                            if (Verified)
                            {
                                if (code.Attributes["ClientToken"] != null)
                                    code.Attributes.Remove(code.Attributes["ClientToken"]);
                                if (code.Attributes["EscapeTo"] != null)
                                    code.Attributes.Remove(code.Attributes["EscapeTo"]);
                                if (code.Attributes["ServerToken"] != null)
                                    code.Attributes.Remove(code.Attributes["ServerToken"]);
                            }
                        }

                        // Only the root element's markup is returned, without any XML declaration.
                        return verifiedConfiguration.DocumentElement.OuterXml;
                    }
                }
            }
            return "";
        }
    }
}
