using MideNex;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

namespace K2_ServerAPI.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LocalConfig : K2ControllerBase
    {
        #region Controller
        private string m_AppDataFolder;
        public const int CheckWorking_CustomCommand = 128;
        private string m_AppFolderM4GO;
        private string m_AppFolderMagoWeb;
        private StringCollection m_UserInfoIgnored = new StringCollection {
            "ACTIVITYCODE",
            "USERIDINFOS",
            "INTERNALAGREEMENT",
            "EXTENSIVEAGREEMENT",
            "USERSLISTAGREEMENT",
            "PRODUCTHASHCODE",
            "ISPUBLICCOMPANY"
        };

        public LocalConfig(ILogger<ControllerBase> Logger, IOptions<K2SettingsAPI> Settings) : base(Logger, Settings)
        {
        }
        #endregion

        #region Endpoints
        [HttpGet("host")]
        public K2Host GetHost()
        {
            K2Host Host = new K2Host();
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.host, "LocalConfig.host");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    Host.name = Dns.GetHostName().ToUpper();
                    Host.ips = Enumerable.Empty<K2HostIP>();
                    foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                            adapter.OperationalStatus == OperationalStatus.Up)
                        {
                            IPInterfaceProperties n_Prop = adapter.GetIPProperties();
                            foreach (UnicastIPAddressInformation address in n_Prop.UnicastAddresses)
                            {
                                if (address.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    Host.ips = Host.ips.Append(new K2HostIP
                                    {
                                        mac = adapter.GetPhysicalAddress().ToString().ToUpper(),
                                        dnssuffix = n_Prop.DnsSuffix.ToUpper(),
                                        address = address.Address.ToString().ToUpper(),
                                    });
                                }
                            }
                        }
                    }
                    K2Host.Encrypt(Host, token, Logger: m_Logger);
                }
            }
            return Host;
        }

        private void SetAppDataFolder()
        {
            if (string.IsNullOrWhiteSpace(m_AppDataFolder)) m_AppDataFolder = m_Settings.appdatapath;
            if (string.IsNullOrWhiteSpace(m_AppDataFolder)) m_AppDataFolder = AppDomain.CurrentDomain.BaseDirectory.Replace(@"\Applications\NorsaTra\K2_Server\K2_ServerAPI\", @"\Taskbuilder\WebFramework\LoginManager\App_Data\");
        }

        [HttpGet("user")]
        public IEnumerable<K2Info> GetUser()
        {
            IEnumerable<K2Info> User = Enumerable.Empty<K2Info>();
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.user, "LocalConfig.user");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    SetAppDataFolder();
                    if (!string.IsNullOrWhiteSpace(m_AppDataFolder))
                    {
                        string filePath = Path.Combine(m_AppDataFolder, "UserInfo.config");
                        if (System.IO.File.Exists(filePath))
                        {
                            XmlDocument UserInfo = new XmlDocument();
                            try
                            {
                                UserInfo.Load(filePath);
                                if (UserInfo.DocumentElement != null)
                                {
                                    foreach (XmlElement child in UserInfo.DocumentElement.ChildNodes)
                                    {
                                        if (!string.IsNullOrWhiteSpace( child.Name) &&
                                            !m_UserInfoIgnored.Contains(child.Name.ToUpper()) &&
                                            !string.IsNullOrWhiteSpace(child.InnerText))
                                        {
                                            User = User.Append(new K2Info
                                            {
                                                name = child.Name.ToUpper(),
                                                value = child.InnerText.ToUpper(),
                                            });
                                        }
                                    }
                                }
                                K2ServiceLog.LogInformation(null, m_Logger, GetType().Name, "GetUser", K2Translate.licFile(filePath));
                            }
                            catch (Exception ex)
                            {
                                K2ServiceLog.LogException(null, m_Logger, GetType().Name, "GetUser", ex);
                            }
                        }
                        else
                        {
                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, "GetUser", K2Translate.licMissing(filePath));
                        }
                        foreach (K2Info item in User)
                        {
                            K2Info.Encrypt(item, token, Logger: m_Logger);
                        }
                    }
                }
            }
            return User;
        }

        [HttpGet("remoteapi")]
        public string GetRemoteAPI()
        {
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.remoteapi, "LocalConfig.remoteapi");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(@"http://www.provider.example/config.xml");
                        if (doc.DocumentElement != null && doc.DocumentElement.Name == "Config" && doc.DocumentElement.Attributes != null)
                        {
                            XmlAttribute uri = doc.DocumentElement.Attributes["RemoteAPI"];
                            if (uri != null) return K2Crypt.EncryptString(K2Crypt.DecryptConfigValue(uri.Value, null, m_Logger), token, Logger: m_Logger);
                        }
                    }
                    catch (Exception ex)
                    {
                        K2ServiceLog.LogException(null, m_Logger, GetType().Name, "GetRemoteAPI", ex);
                    }
                }
            }
            return string.Empty;
        }

        private bool ClientTokenIsValid(string ClientToken)
        {
            if (!string.IsNullOrWhiteSpace(ClientToken) && ClientToken.Length == 10)
            {
                for (int pos = 0; pos < ClientToken.Length; pos++)
                {
                    if (ClientToken[pos] < 48 || ClientToken[pos] > 57)
                    {
                        return false; // Bad number
                    }
                }
                return true; // OK
            }
            return false; // Bad length
        }

        private string ComputeServerToken(string ClientToken, string Token)
        {
            string ST = string.Empty;
            int pst = 0;
            int psl = 0;
            int psu = 0;
            for (int pct = 0; pct < ClientToken.Length; pct++)
            {
                if (ClientToken[pct] >= 48 && ClientToken[pct] <= 51) // 0..3
                {
                    if (pst == 0)
                    {
                        if(((float)pct/2) == (pct/2))
                        {
                            pst = 1;
                        }
                        else
                        {
                            pst = -1;
                        }
                    }
                    else if (pst>0)
                    {
                        pst++;
                    }
                    else
                    {
                        pst--;
                    }
                    bool found = false;
                    while (Math.Abs(pst) <= Token.Length && !found)
                    {
                        char cst;
                        if(pst > 0)
                        {
                            cst = Token[pst-1];
                        }
                        else
                        {
                            cst = Token[Token.Length + pst];
                        }
                        if(cst >= 65 && cst <= 90)  // A..Z
                        {
                            ST = ST + cst;
                            found = true;
                        }
                        else if (pst > 0)
                        {
                            pst++;
                        }
                        else
                        {
                            pst--;
                        }
                    }
                }
                else if (ClientToken[pct] >= 52 && ClientToken[pct] <= 55) // 4..7
                {
                    if (psl == 0)
                    {
                        if(((float)pct/2) == (pct/2))
                        {
                            psl = 1;
                        }
                        else
                        {
                            psl = -1;
                        }
                    }
                    else if (psl>0)
                    {
                        psl++;
                    }
                    else
                    {
                        psl--;
                    }
                    bool found = false;
                    while (Math.Abs(psl) <= Token.Length && !found)
                    {
                        char csl;
                        if(psl > 0)
                        {
                            csl = Token[psl-1];
                        }
                        else
                        {
                            csl = Token[Token.Length + psl];
                        }
                        if(csl >= 97 && csl <= 122)  // a..z
                        {
                            ST = ST + csl;
                            found = true;
                        }
                        else if (psl > 0)
                        {
                            psl++;
                        }
                        else
                        {
                            psl--;
                        }
                    }
                    }
                else
                {
                    if (psu == 0)
                    {
                        if(((float)pct/2) == (pct/2))
                        {
                            psu = 1;
                        }
                        else
                        {
                            psu = -1;
                        }
                    }
                    else if (psu>0)
                    {
                        psu++;
                    }
                    else
                    {
                        psu--;
                    }
                    bool found = false;
                    while (Math.Abs(psu) <= Token.Length && !found)
                    {
                        char csu;
                        if(psu > 0)
                        {
                            csu = Token[psu-1];
                        }
                        else
                        {
                            csu = Token[Token.Length + psu];
                        }
                        if (csu >= 48 && csu <= 57)  // 0..9
                        {
                            ST = ST + csu;
                            found = true;
                        }
                        else if (psu > 0)
                        {
                            psu++;
                        }
                        else
                        {
                            psu--;
                        }
                    }
                }
            }
            return ST;
        }

        [HttpGet("checkescape")]
        public bool CheckEscape(string ConfigurationID, string HostID, string ClientToken, DateTime EscapeTo, string ServerToken)
        {
            bool ret = false;
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.checkescape, "LocalConfig.checkescape");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    // Client verification
                    if (!string.IsNullOrWhiteSpace(ConfigurationID) &&
                        !string.IsNullOrWhiteSpace(HostID) &&
                        ClientTokenIsValid(ClientToken) &&
                        !string.IsNullOrWhiteSpace(ServerToken) &&
                        EscapeTo.AddDays(1) > System.DateTime.Now)
                    {
                        string ST = string.Empty;
                        ConfigurationID = K2Crypt.DecryptString(ConfigurationID, token, Logger: m_Logger).Replace("-", "");
                        HostID = K2Crypt.DecryptString(HostID, token, Logger: m_Logger).Replace("-", "");
                        string Token = "XXX0000000000KKKXXX0000000000KKK".Replace("0000000000", ClientToken);
                        for (int pos = 0; pos < Token.Length; pos++)
                        {
                            if (Token[pos] == 'X' && pos < ConfigurationID.Length)
                            {
                                Token = Token.Substring(0, pos) + ConfigurationID[pos] + Token.Substring(pos + 1);
                            }
                            else if (Token[pos] == 'K' && pos < HostID.Length)
                            {
                                Token = Token.Substring(0, pos) + HostID[pos] + Token.Substring(pos + 1);
                            }
                        }
                        string Body = K2Crypt.EncryptString(EscapeTo.ToString("d", DateTimeFormatInfo.InvariantInfo), Token, Logger: m_Logger);
                        ST = ComputeServerToken(ClientToken, Body);
                        ret = String.Compare(ServerToken, ST, false) == 0;
                    }
                }
            }
            return ret;
        }

        private static IEnumerable<K2App> lockedApps { get; set; } = Enumerable.Empty<K2App>();

        [HttpPost("lockcal")]
        public bool Lock(string User, short MaxUsers, [FromBody] string App)
        {
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.lockcal, "LocalConfig.lockcal");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    App = K2Crypt.DecryptString(App, token, Logger: m_Logger);
                    User = K2Crypt.DecryptString(User, token, Logger: m_Logger);
                    K2App app = null;
                    if (lockedApps.Any())
                    {
                        foreach (K2App item in lockedApps)
                        {
                            if (item.name == App) app = item;
                        }
                    }
                    if (app == null)
                    {
                        app = new K2App
                        {
                            name = App
                        };
                        lockedApps = lockedApps.Append(app);
                    }
                    if (app != null)
                    {
                        return app.User(User, MaxUsers);
                    }
                }
            }
            return false;
        }

        [HttpPost("unlockcal")]
        public bool Unlock([FromBody] string User)
        {
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.unlockcal, "LocalConfig.unlockcal");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    User = K2Crypt.DecryptString(User, token, Logger: m_Logger);

                    if (lockedApps != null)
                    {
                        foreach (K2App item in lockedApps)
                        {
                            item.Remove(User);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        [HttpGet("lockedcals")]
        public IEnumerable<K2App> Locks()
        {
            IEnumerable<K2App> ret = Enumerable.Empty<K2App>();
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.lockedcals, "LocalConfig.lockedcals");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    if (lockedApps != null)
                    {
                        foreach (K2App item in lockedApps)
                        {
                            K2App xItem = new K2App(item);
                            K2App.Encrypt(xItem, token, Logger: m_Logger);
                            ret = ret.Append(xItem);
                        }
                    }
                }
            }
            return ret;
        }

        [HttpPost("checkservice")]
        public bool CheckService([FromBody] string ServiceName)
        {
            if (
                m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.checkservice, "LocalConfig.checkservice");
                if (!string.IsNullOrWhiteSpace(token) && !string.IsNullOrWhiteSpace(ServiceName))
                {
                    ServiceName = K2Crypt.DecryptString(ServiceName, token, Logger: m_Logger);
                    DateTime now = DateTime.Now;
                    now = now.AddMilliseconds(-now.Millisecond).AddSeconds(-now.Second);
                    bool ret = true;
                    // Exec custom command and ignore read error
                    try
                    {
                        using ServiceController check = new ServiceController(ServiceName);
                        if (check != null &&
                            check.Status == ServiceControllerStatus.Running)
                        {
                            check.ExecuteCommand(CheckWorking_CustomCommand);
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        ret = false;
                        K2ServiceLog.LogException(null, m_Logger, GetType().Name,
                             "CheckService", ex);
                    }
                    if (ret && ServiceName.IndexOf('\'') >= 0)
                    {
                        ret = false;
                    }
                    if (ret)
                    {
                        // Wait for tracing
                        Thread.Sleep(30000);
                        // Read Logs
                        EventLogQuery QueryLast = new EventLogQuery("Resource Kit services", PathType.LogName, "*[System/Provider/@Name='" + ServiceName + "_interop' and System/EventID='" + 8.ToString(NumberFormatInfo.InvariantInfo) + "' and System/TimeCreated/@SystemTime>='" + now.ToUniversalTime().ToString("s", DateTimeFormatInfo.InvariantInfo).Trim('Z') + "']")
                        {
                            ReverseDirection = true
                        };
                        try
                        {
                            using EventLogReader LogReader = new EventLogReader(QueryLast);
                            using EventRecord? LastEvent = LogReader.ReadEvent();
                            ret = LastEvent != null;
                        }
                        catch (Exception ex)
                        {
                            ret = false;
                            K2ServiceLog.LogException(null, m_Logger, GetType().Name,
                                 "CheckService", ex);
                        }
                    }
                    return ret;
                }
            }
            return false;
        }

        private void SetAppFolder(bool M4GO)
        {
            if (M4GO)
            {
                if (string.IsNullOrWhiteSpace(m_AppFolderM4GO)) m_AppFolderM4GO = m_Settings.apppathM4GO;
                if (string.IsNullOrWhiteSpace(m_AppFolderM4GO)) m_AppFolderM4GO = AppDomain.CurrentDomain.BaseDirectory.Replace(@"NorsaTra\K2_Server\K2_ServerAPI\", @"");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(m_AppFolderMagoWeb)) m_AppFolderMagoWeb = m_Settings.apppathMagoWeb;
                if (string.IsNullOrWhiteSpace(m_AppFolderMagoWeb)) m_AppFolderMagoWeb = AppDomain.CurrentDomain.BaseDirectory.Replace(@"NorsaTra\K2_Server\K2_ServerAPI\", @"");
            }
        }

        [HttpPost("resync")]
        public bool Resync(bool M4GO, string Instance, bool? ResetK2Server, bool? ResetUPOnLine, [FromBody] string[] MF)
        {
            bool ret = false;
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.resync, "LocalConfig.resync");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    ret = true;
                    if (MF != null && MF.Length > 0)
                    {
                        SetAppFolder(M4GO);
                        string folder = M4GO ? m_AppFolderM4GO : m_AppFolderMagoWeb;
                        if (folder != null)
                        {
                            for (int pos = 0; pos < MF.Length; pos++)
                            {
                                MF[pos] = K2Crypt.DecryptString(MF[pos], token, Logger: m_Logger).ToUpper();
                            }
                            List<string> names = MF.ToList();
                            if (!folder.EndsWith(Path.DirectorySeparatorChar)) folder += Path.DirectorySeparatorChar;
                            foreach (string prdName in new string[] { "NorsaTra", "UPie", "Express", "QnR", "TreasuryWeb" })
                            {
                                string prdFolder = folder + prdName + (M4GO ? @"\Solutions\Modules" : @"\Fragments").Replace('\\', Path.DirectorySeparatorChar);
                                if (Directory.Exists(prdFolder))
                                {
                                    foreach (string item in Directory.EnumerateFiles(prdFolder, "*.*"))
                                    {
                                        string newName = string.Empty;
                                        switch (Path.GetExtension(item).ToLower())
                                        {
                                            case ".csm":
                                                if(names.IndexOf(Path.GetFileNameWithoutExtension(item).ToUpper()) == -1)
                                                {
                                                    newName = Path.ChangeExtension(item, ".disabledcsm");
                                                }
                                                break;
                                            case ".xml":
                                                if (names.IndexOf(Path.GetFileNameWithoutExtension(item).ToUpper()) == -1)
                                                {
                                                    newName = Path.ChangeExtension(item, M4GO ? ".disabledxml" : ".disabled");
                                                }
                                                break;
                                            case ".disabled":
                                            case ".disabledxml":
                                                if (names.IndexOf(Path.GetFileNameWithoutExtension(item).ToUpper()) >= 0)
                                                {
                                                    newName = Path.ChangeExtension(item, ".xml");
                                                }
                                                break;
                                            case ".disabledcsm":
                                                if (names.IndexOf(Path.GetFileNameWithoutExtension(item).ToUpper()) >= 0)
                                                {
                                                    newName = Path.ChangeExtension(item, ".csm");
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                        if (!string.IsNullOrWhiteSpace(newName))
                                        {
                                            if (System.IO.File.Exists(newName)) System.IO.File.Delete(newName);
                                            System.IO.File.Move(item, newName);
                                        }
                                    }
                                }
                            }
                            K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", (M4GO ? "Modules" : "Fragmens") + " updated");
                        }

                        if (M4GO)
                        {
                            SetAppDataFolder();

                            if (!string.IsNullOrWhiteSpace(m_AppDataFolder))
                            {
                                foreach (string prdName in new string[] { "NorsaTra", "UPie", "Express", "QnR", "TreasuryWeb" })
                                {
                                    string prdFile = Path.Combine(m_AppDataFolder, prdName + ".Licensed.config");
                                    if (System.IO.File.Exists(prdFile))
                                    {
                                        XmlDocument LicModules = new XmlDocument();
                                        try
                                        {
                                            LicModules.Load(prdFile);

                                            bool hasChanges = false;
                                            if (LicModules.DocumentElement != null)
                                            {
                                                List<string> toRemove = new List<string>();
                                                XmlNodeList? nodes = LicModules.DocumentElement.SelectNodes("Product/SalesModule");
                                                if (nodes != null)
                                                {
                                                    foreach (XmlNode child in nodes)
                                                    {
                                                        if (child.Attributes != null)
                                                        {
                                                            XmlAttribute? attributeName = child.Attributes["name"];
                                                            if (attributeName != null && !string.IsNullOrWhiteSpace(attributeName.Value))
                                                            {
                                                                bool found = false;
                                                                foreach (string item in MF)
                                                                {
                                                                    if (string.Compare(item, attributeName.Value, true) == 0)
                                                                    {
                                                                        found = true;
                                                                        break;
                                                                    }
                                                                }
                                                                if (!found)
                                                                {
                                                                    toRemove.Add(attributeName.Value);
                                                                    if (child.ParentNode != null)
                                                                    {
                                                                        hasChanges = true;
                                                                        child.ParentNode.RemoveChild(child);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                if (hasChanges)
                                                {
                                                    nodes = LicModules.DocumentElement.SelectNodes("Product/SalesModule");
                                                    if (nodes != null && nodes.Count > 0)
                                                    {
                                                        LicModules.Save(prdFile);
                                                    }
                                                    else
                                                    {
                                                        System.IO.File.Delete(prdFile);
                                                    }
                                                }
                                            }
                                            K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", prdName + ".Licensed.config updated");
                                        }
                                        catch (Exception ex)
                                        {
                                            K2ServiceLog.LogException(null, m_Logger, GetType().Name, "Resync", ex);
                                            ret = false;
                                        }
                                    }
                                }
                            }
                            Instance = K2Crypt.DecryptString(Instance, token, Logger: m_Logger);
                            if (!string.IsNullOrWhiteSpace(Instance))
                            {
                                using ServerManager iis = new ServerManager();
                                ApplicationPool? pool = iis.ApplicationPools["MA_" + Instance + "_LoginManagerAppPool"];
                                if (pool != null)
                                {
                                    try
                                    {
                                        pool.Recycle();
                                    }
                                    catch (Exception ex)
                                    {
                                        K2ServiceLog.LogException(null, m_Logger, GetType().Name, "Resync", ex);
                                        ret = false;
                                    }
                                    K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", pool.Name + " recycled");
                                }
                            }
                        }
                    }
                    IEnumerable<string> started = Enumerable.Empty<string>();
                    if (ResetK2Server.HasValue && ResetK2Server.Value)
                    {
                        {
                            try
                            {
                                string svcName = M4GO ? "K2ConfigHandler4" : "K2ConfigHandlerWeb";
                                using ServiceController cfgSvc = new ServiceController(svcName);
                                if (cfgSvc != null)
                                {
                                    if (cfgSvc.Status != ServiceControllerStatus.Stopped)
                                    {
                                        cfgSvc.Stop();
                                        started = started.Append(cfgSvc.ServiceName);
                                        K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", cfgSvc.ServiceName + " stopped");
                                    }
                                }
                                else
                                {
                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, "Resync", "Service '" + svcName + "' not found");
                                }
                            }
                            catch (Exception ex)
                            {
                                K2ServiceLog.LogException(null, m_Logger, GetType().Name, "Resync", ex);
                                ret = false;
                            }
                        }
                        // K2 Server
                        string appK2ServerName = M4GO ? "zalvoRia x M4GO K2 Server API" : "dorreVex x MagoWeb K2 Server API";
                        using ServerManager iisK2Server = new ServerManager();
                        ApplicationPool? appK2ServerPool = iisK2Server.ApplicationPools[appK2ServerName];
                        if (appK2ServerPool != null)
                        {
                            try
                            {
                                appK2ServerPool.Recycle();
                            }
                            catch (Exception ex)
                            {
                                K2ServiceLog.LogException(null, m_Logger, GetType().Name, "Resync", ex);
                                ret = false;
                            }
                            K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", "Pool '" + appK2ServerPool.Name + "' recycled");
                        }
                        else
                        {
                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, "Resync", "Pool '" + appK2ServerName + "' not found");
                        }
                    }
                    if (ResetUPOnLine.HasValue && ResetUPOnLine.Value)
                    {
                        {
                            try
                            {
                                string svcName = M4GO ? "UPNotifyHandler4" : "UPNotifyHandlerWeb";
                                using ServiceController upncfgSvc = new ServiceController(svcName);
                                if (upncfgSvc != null)
                                {
                                    if (upncfgSvc.Status != ServiceControllerStatus.Stopped)
                                    {
                                        upncfgSvc.Stop();
                                        started = started.Append(upncfgSvc.ServiceName);
                                        K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", upncfgSvc.ServiceName + " stopped");
                                    }
                                }
                                else
                                {
                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, "Resync", "Service '" + svcName + "' not found");
                                }
                                svcName = M4GO ? "UPRequestHandler4" : "UPRequestHandlerWeb";
                                using ServiceController upnSvc = new ServiceController(svcName);
                                if (upnSvc != null)
                                {
                                    if (upnSvc.Status != ServiceControllerStatus.Stopped)
                                    {
                                        upnSvc.Stop();
                                        started = started.Append(upnSvc.ServiceName);
                                        K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", upnSvc.ServiceName + " stopped");
                                    }
                                }
                                else
                                {
                                    K2ServiceLog.LogError(null, m_Logger, GetType().Name, "Resync", "Service '" + svcName + "' not found");
                                }
                            }
                            catch (Exception ex)
                            {
                                K2ServiceLog.LogException(null, m_Logger, GetType().Name, "Resync", ex);
                                ret = false;
                            }
                        }
                        // UP OnLine
                        string appUPOnLineName = M4GO ? "zalvoRia x M4GO UP OnLine API" : "dorreVex x MagoWeb UP OnLine API";
                        using ServerManager iisUPOnLine = new ServerManager();
                        ApplicationPool? appUPOnLinePool = iisUPOnLine.ApplicationPools[appUPOnLineName];
                        if (appUPOnLinePool != null)
                        {
                            try
                            {
                                appUPOnLinePool.Recycle();
                            }
                            catch (Exception ex)
                            {
                                K2ServiceLog.LogException(null, m_Logger, GetType().Name, "Resync", ex);
                                ret = false;
                            }
                            K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", appUPOnLinePool.Name + " recycled");
                        }
                        else
                        {
                            K2ServiceLog.LogError(null, m_Logger, GetType().Name, "Resync", "Pool '" + appUPOnLineName + "' not found");
                        }
                    }
                    {
                        foreach (string item in started)
                        {
                            try
                            {
                                using ServiceController svc = new ServiceController(item);
                                svc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                                if (svc != null && svc.Status == ServiceControllerStatus.Stopped)
                                {
                                    svc.Start();
                                    K2ServiceLog.LogWarning(null, m_Logger, GetType().Name, "Resync", svc.ServiceName + " started");
                                }
                            }
                            catch (Exception ex)
                            {
                                K2ServiceLog.LogException(null, m_Logger, GetType().Name, "Resync", ex);
                                ret = false;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        [HttpGet("loginmanager")]
        public K2WebService GetLoginManager()
        {
            K2WebService ret = new K2WebService();
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.loginmanager, "LocalConfig.loginmanager");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    ret.Merge(m_Settings.M4GOLoginManager);
                    K2WebService.Encrypt(ret, token, Logger: m_Logger);
                }
            }
            return ret;
        }

        [HttpGet("tbservices")]
        public K2WebService GetTbServices()
        {
            K2WebService ret = new K2WebService();
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.tbservices, "LocalConfig.tbservices");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    ret.Merge(m_Settings.M4GOTbServices);
                    K2WebService.Encrypt(ret, token, Logger: m_Logger);
                }
            }
            return ret;
        }

        [HttpGet("lockmanager")]
        public K2WebService GetLockManager()
        {
            K2WebService ret = new K2WebService();
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.lockmanager, "LocalConfig.lockmanager");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    ret.Merge(m_Settings.M4GOLockManager);
                    K2WebService.Encrypt(ret, token, Logger: m_Logger);
                }
            }
            return ret;
        }

        [HttpGet("subscriptionurl")]
        public K2WebService GetSubscriptionUrl(string Subscription)
        {
            K2WebService ret = new K2WebService();
            if (m_Settings != null &&
                m_Settings.requests != null &&
                m_Settings.requests.LocalConfig != null)
            {
                string token = HasValid(m_Settings.requests.LocalConfig.subscriptionurl, "LocalConfig.subscriptionurl");
                if (!string.IsNullOrWhiteSpace(token))
                {
                    ret.Merge(m_Settings.Get(Subscription));
                    K2WebService.Encrypt(ret, token, Logger: m_Logger);
                }
            }
            return ret;
        }
        #endregion

    }
}
