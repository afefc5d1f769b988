using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;
using System.Xml;
using MideNex;
using Xunit;

namespace Tests
{
    public class K2DataTests : IClassFixture<K2DataTests.Servers>
    {
        /// <summary>The K2 Server API on the SQL stand-in, mailing to an SMTP sink, reaching the outside addresses through the web stand-in.</summary>
        public sealed class Servers : IDisposable
        {
            public readonly SqlServerHost Sql = new SqlServerHost();
            public readonly SmtpSink Smtp = new SmtpSink();
            public readonly WebStandIn Web = new WebStandIn();
            public readonly RSA Rsa = RSA.Create(2048);
            public readonly ApiHost Api;

            public Servers()
            {
                Api = Start(false);
            }

            /// <summary>Starts the K2 Server API; with a LockManager url, as an M4GO installation (an Installation.ver beside it) using that LockManager.</summary>
            public ApiHost Start(bool UseAim, string LockManager = null)
            {
                string password = K2Crypt.EncryptConfigValue(SqlServerHost.Password, null, null);
                JsonObject Db(string name) => new JsonObject { ["server"] = Sql.Server, ["database"] = name, ["login"] = SqlServerHost.Login, ["password"] = password, ["timeout"] = 15 };
                JsonObject config = Db("K2Config");
                config["privatekey"] = K2Crypt.EncryptConfigValue(Rsa.ToXmlString(true), null, null);
                JsonObject zeta = Db("Company1");
                zeta["company"] = "ZETA";
                var settings = new JsonObject
                {
                    ["settings"] = new JsonObject
                    {
                        ["syssql"] = Db("MagoSystem"),
                        ["configsql"] = config,
                        ["compsql"] = new JsonArray(zeta),
                        ["email"] = new JsonObject
                        {
                            ["useaim"] = UseAim,
                            ["from"] = new JsonObject { ["address"] = "k2server@localhost", ["display"] = "K2 Server" },
                            ["smtp"] = new JsonObject { ["host"] = "127.0.0.1", ["port"] = Smtp.Port, ["ssl"] = false, ["timeout"] = 30000 }
                        }
                    }
                };
                if (LockManager == null)
                    return new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", K2ServerApiTests.Custom, settings.ToJsonString(), Proxy: Web.Url);
                settings["settings"]["M4GOLockManager"] = new JsonObject { ["baseurl"] = LockManager };
                return new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", "customsettings.json", settings.ToJsonString(),
                                   folder => File.WriteAllText(Path.Combine(folder, "Installation.ver"), "4"), Web.Url);
            }

            public void Dispose()
            {
                Api.Dispose();
                Web.Dispose();
                Smtp.Dispose();
                Sql.Dispose();
            }
        }

        private readonly Servers m_Servers;
        private SqlServerHost Sql => m_Servers.Sql;
        private ApiHost Api => m_Servers.Api;

        public K2DataTests(Servers servers) { m_Servers = servers; }

        private static string Dec(JsonNode value, string token) => value == null ? null : K2Crypt.DecryptString((string)value, token, null, null);
        private static string Enc(string value, string token) => K2Crypt.EncryptString(value, token, null, null);

        private static readonly object Rows = new object();
        private static bool m_SystemRows;

        /// <summary>Companies of the Mago system database: ACME is good; BETA's owner has no password, GAMMA's owner is disabled; DELTA and OMEGA do not count.</summary>
        private void SystemRows()
        {
            lock (Rows)
            {
                if (m_SystemRows) return;
                m_SystemRows = true;
                Sql.Run("MagoSystem",
                    "INSERT INTO [MSD_Providers] ([ProviderId],[Provider]) VALUES (1,'SQLOLEDB') " +
                    "INSERT INTO [MSD_Providers] ([ProviderId],[Provider]) VALUES (2,'OTHER') " +
                    "INSERT INTO [MSD_Logins] ([LoginId],[Login]) VALUES (7,'k2admin') " +
                    "INSERT INTO [MSD_Logins] ([LoginId],[Login]) VALUES (8,'owner2') " +
                    "INSERT INTO [MSD_Logins] ([LoginId],[Login],[Disabled]) VALUES (9,'gone',1) " +
                    $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner]) VALUES (1,'ACME',1,'{Sql.Server}','Company1',7) " +
                    $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner]) VALUES (2,'BETA',1,'{Sql.Server}','Company2',8) " +
                    $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner]) VALUES (3,'GAMMA',1,'{Sql.Server}','Company3',9) " +
                    $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner]) VALUES (4,'DELTA',2,'{Sql.Server}','Company4',7) " +
                    $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner],[Disabled]) VALUES (5,'OMEGA',1,'{Sql.Server}','Company5',7,1)");
            }
        }

        private List<(string Company, string Login, string Password, int Error)> Companies(string query)
        {
            string token = Api.GetString("/api/Tokens/token");
            return JsonNode.Parse(Api.GetString("/api/Companies/get" + query)).AsArray()
                .Select(c => (Dec(c["company"], token), Dec(c["login"], token), Dec(c["password"], token), (int)c["error"])).ToList();
        }

        [Fact]
        public void CompaniesComeFromTheSystemDatabaseAndTheSettings()
        {
            SystemRows();
            var good = Companies("?Bad=false");
            Assert.Equal(new[] { "ACME", "ZETA" }, good.Select(c => c.Company));
            Assert.Equal(K2Crypt.EncryptConfigValue(SqlServerHost.Password, null, null), good[0].Password);

            var bad = Companies("?Bad=true");
            Assert.Equal(new[] { ("BETA", (int)K2Company.K2Errors.noDBServerLoginPassword), ("GAMMA", (int)K2Company.K2Errors.noDBOwnerLogin) },
                         bad.Select(c => (c.Company, c.Error)));

            Assert.Equal(new[] { "ACME" }, Companies("?Company=ac%25").Select(c => c.Company));
            Assert.Equal(new[] { "BETA", "ZETA" }, Companies("?Company=_eta").Select(c => c.Company));
        }

        [Fact]
        public void LocksOfTheCompanyDatabasesAreListed()
        {
            SystemRows();
            Sql.Run("Company1",
                "INSERT INTO [TB_Locks] ([user],[process],[table],[tbtoken],[address],[date],[key]) VALUES ('anna','Mago','MA_Items','t1','10.0.0.5','2026-12-11T08:00:00','A001') " +
                "INSERT INTO [TB_Locks] ([user],[process],[table],[tbtoken],[address],[date],[key]) VALUES ('bruno','Mago','MA_SaleOrd','t2','10.0.0.6','2026-12-11T08:05:00','SO-7')");
            string token = Api.GetString("/api/Tokens/token");
            var locks = JsonNode.Parse(Api.GetString("/api/Locks/get?Company=ACME&Table=MA_Items")).AsArray();
            var only = Assert.Single(locks);
            Assert.Equal(("ACME", "anna", "A001", "10.0.0.5"), (Dec(only["company"], token), Dec(only["user"], token), Dec(only["key"], token), Dec(only["address"], token)));
            Assert.Equal(new DateTime(2026, 12, 11, 8, 0, 0), (DateTime)only["date"]);

            Assert.Equal(new[] { "SO-7" }, JsonNode.Parse(Api.GetString("/api/Locks/get?Company=ACME&User=BRUNO")).AsArray().Select(l => Dec(l["key"], token)));
        }

        [Fact]
        public void OnM4GOTheLocksComeFromTheLockManager()
        {
            SystemRows();
            using var mago = new ApiHost("stubs/Mago", "Mago.dll", null, null, folder => File.WriteAllText(Path.Combine(folder, "data", "locks.xml"),
                "<Locks><Lock company='Company1' user='carla' process='Mago' table='MA_Items' tbtoken='t9' address='10.0.0.9' date='2026-12-11T09:30:00' key='B002'/>" +
                "<Lock company='Company1' user='dario' table='MA_Jobs' key='J1'/><Lock company='Company9' user='carla' table='MA_Items' key='X'/></Locks>"));
            using var api = m_Servers.Start(false, mago.BaseUrl + "/LockManager/LockManager.asmx");
            string token = api.GetString("/K2_ServerAPI/api/Tokens/token");
            var only = Assert.Single(JsonNode.Parse(api.GetString("/K2_ServerAPI/api/Locks/get?Company=ACME&Table=MA_Items")).AsArray());
            Assert.Equal(("ACME", "carla", "B002", "10.0.0.9"), (Dec(only["company"], token), Dec(only["user"], token), Dec(only["key"], token), Dec(only["address"], token)));
            Assert.Equal(new DateTime(2026, 12, 11, 9, 30, 0), (DateTime)only["date"]);
        }
    
        private static bool m_Catalogue;

        /// <summary>The product catalogue: NorsaTra by producer P1, with its sales module NTCORE.</summary>
        private void Catalogue()
        {
            lock (Rows)
            {
                if (m_Catalogue) return;
                m_Catalogue = true;
                Sql.Run("K2Config",
                    "INSERT INTO [EB_Producers] ([Code],[Description],[MAProducer]) VALUES ('P1','Producer One','MicroArea') " +
                    "INSERT INTO [EB_Products] ([Code],[Description],[Producer],[MAProduct],[MAShortProduct]) VALUES ('NT','NorsaTra','P1','NorsaTra','NT') " +
                    "INSERT INTO [EB_ProductsModules] ([Code],[Module],[MAModule],[Description]) VALUES ('NT','CORE','NTCORE','NorsaTra core') " +
                    "INSERT INTO [EB_ProductsVersions] ([Code],[Version],[ReleaseDate]) VALUES ('NT','4 3.14','20260101')");
            }
        }

        private List<string> Logs() => Sql.Query("K2Config", "SELECT [LogMessage] FROM [EB_Logs]").Select(r => (string)r[0]).ToList();

        [Fact]
        public void SerialNumbersAreRefusedByTheGeneratorAndOrdersStay()
        {
            Catalogue();
            Sql.Run("K2Config", "INSERT INTO [EB_ProductsOrders] ([Code],[Module],[Quantity],[CALs],[MAEdition],[MADatabase],[MAOpSystem],[MACountry],[OrderDate],[Distributor],[Reseller],[Customer]) " +
                                "VALUES ('NT','CORE',2,5,'PRO','SQL','WIN','IT','2026-12-01T10:00:00','D1','R1','C1')");
            string token = Api.GetString("/api/Tokens/token");
            string query = "?ProductCode=" + Uri.EscapeDataString(Enc("NT", token)) + "&ModuleCode=" + Uri.EscapeDataString(Enc("CORE", token)) +
                           "&Edition=" + Uri.EscapeDataString(Enc("PRO", token)) + "&Database=" + Uri.EscapeDataString(Enc("SQL", token)) +
                           "&Country=" + Uri.EscapeDataString(Enc("IT", token)) + "&CAL=3&Quantity=2";
            HttpResponseMessage get = Api.Http.GetAsync(Api.BaseUrl + "/api/SerialNumbers/get" + query).Result;
            Assert.Equal(HttpStatusCode.NoContent, get.StatusCode);

            HttpResponseMessage orders = Api.Http.PostAsync(Api.BaseUrl + "/api/SerialNumbers/GenerateSerialNumbersFromOrders", null).Result;
            Assert.Equal("0", orders.Content.ReadAsStringAsync().Result);
            Assert.Contains(Logs(), l => l.StartsWith("SN: M.A. Sales Module: NorsaTra[NT] - NTCORE[CO05] (PRO,SQL,WIN,IT) requires 2 serials."));
            Assert.Contains(Logs(), l => l.Contains("returned an error (403_Serial number generation refused"));
            Assert.Equal(2, (int)Sql.Query("K2Config", "SELECT [Quantity] FROM [EB_ProductsOrders] WHERE [Code]='NT'").Single()[0]);
            Assert.Empty(Sql.Query("K2Config", "SELECT [Serial] FROM [EB_Serials]"));
        }
    
        /// <summary>An activation request as the server decrypts it: the XML AES-encrypted, its key RSA-encrypted with the server's public key.</summary>
        private StringContent ActivationRequest(string Serial)
        {
            string xml = "<ActivationInfo><UserInfo><Name>Mario Rossi</Name><Company>ACME</Company></UserInfo><LicensedFiles>" +
                         "<LicensedFile name=\"NorsaTra.Licensed.config\"><Configuration>" +
                         "<Product name=\"NorsaTra\" IsNewActivation=\"true\" DBMS=\"SQLServer\" ServerIP=\"10.0.0.1\" ActivationSession=\"S-1\" " +
                         "MasterProduct=\"Mago4\" MasterProductServerSerialNumber=\"M4-SN-1\" MasterProductVersion=\"3.14\">" +
                         "<SalesModule name=\"NTCORE\" producer=\"MicroArea\"><Serial>" + Serial + "</Serial></SalesModule>" +
                         "</Product></Configuration></LicensedFile></LicensedFiles></ActivationInfo>";
            using Aes aes = Aes.Create();
            aes.GenerateKey();
            aes.IV = Encoding.UTF8.GetBytes("1234567890123456");
            string info = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(Encoding.UTF8.GetBytes(xml), 0, xml.Length));
            string key = Convert.ToBase64String(m_Servers.Rsa.Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1));
            return new StringContent(new JsonObject { ["ActivationInfo"] = info, ["Key"] = key }.ToJsonString(), Encoding.UTF8, "application/json");
        }

        [Fact]
        public void ActivationOfAnUnknownSerialIsRefusedAndLogged()
        {
            Catalogue();
            HttpResponseMessage check = Api.Http.PostAsync(Api.BaseUrl + "/api/Activations/CheckSerialNumber", ActivationRequest("NT-UNKNOWN-1")).Result;
            Assert.Equal(HttpStatusCode.BadRequest, check.StatusCode);
            Assert.Equal("The serial number is not valid.", check.Content.ReadAsStringAsync().Result);
            var request = Sql.Query("K2Config", "SELECT R.[RequestGUID], M.[Serial] FROM [EB_Requests] R INNER JOIN [EB_RequestsModules] M ON M.[RequestGUID]=R.[RequestGUID] WHERE R.[Activation]='1'").Single();
            Assert.Equal("NT-UNKNOWN-1", request[1]);
            Assert.Contains(Sql.Query("K2Config", "SELECT [RequestGUID], [LogMessage] FROM [EB_Logs]"), l => (string)l[0] == (string)request[0] && (string)l[1] == "The serial number is not valid.");

            HttpResponseMessage commit = Api.Http.PostAsync(Api.BaseUrl + "/api/Activations/CommitActivation", ActivationRequest("NT-UNKNOWN-1")).Result;
            Assert.True(commit.IsSuccessStatusCode);
            var confirmation = Sql.Query("K2Config", "SELECT [RequestGUID] FROM [EB_Requests] WHERE [Confirmation]='1'").Single();
            Assert.Contains(Sql.Query("K2Config", "SELECT [RequestGUID], [LogMessage] FROM [EB_Logs]"), l => (string)l[0] == (string)confirmation[0] && (string)l[1] == "The serial number is not valid.");
            Assert.Empty(Sql.Query("K2Config", "SELECT [Serial] FROM [EB_Serials] WHERE [Activated]='1' OR [Confirmed]='1'"));

            HttpResponseMessage empty = Api.Http.PostAsync(Api.BaseUrl + "/api/Activations/CheckSerialNumber", new StringContent("{\"Key\":\"x\"}", Encoding.UTF8, "application/json")).Result;
            Assert.Equal("The activation information is missing.", empty.Content.ReadAsStringAsync().Result);
        }
    
        /// <summary>A web configuration: subscription, limits, user information and one fragment.</summary>
        private void Configuration(string Code, string Subscription, int MaxHosts, int MaxCompanies, string Extra = "")
        {
            Catalogue();
            Sql.Run("K2Config",
                "INSERT INTO [EB_Configurations] ([ConfigurationGUID],[NFS],[MaxHosts],[MaxCompanies],[ConfigurationValidityMinH],[ConfigurationValidityMaxH],[WebSubscription],[WebInstance],[WebCustomer]) " +
                $"VALUES ('{Code}','0',{MaxHosts},{MaxCompanies},150,350,'{Subscription}','INST1','CUST-{Subscription}') " +
                $"INSERT INTO [EB_ConfigurationsInformations] ([ConfigurationGUID],[Name],[Value]) VALUES ('{Code}','NAME','Mario Rossi') " +
                $"INSERT INTO [EB_ConfigurationsInformations] ([ConfigurationGUID],[Name],[Value]) VALUES ('{Code}','EMAIL','mario@acme.example') " +
                $"INSERT INTO [EB_ConfigurationsWebFragments] ([ConfigurationGUID],[WebFragment],[MaxUsers]) VALUES ('{Code}','NTCORE',5) " + Extra);
        }

        private static string Request(string Subscription, string Root = "", string Hosts = "", string Companies = "") =>
            "<RemoteConfig version=\"1.0\"" + Root + "><User><Info name=\"SUBSCRIPTIONKEY\" value=\"" + Subscription + "\"/><Info name=\"INSTANCEKEY\" value=\"INST1\"/></User>" +
            "<Modules><Fragment name=\"NTCORE\"/></Modules><Hosts>" + Hosts + "</Hosts><Companies>" + Companies + "</Companies></RemoteConfig>";

        private const string Host = "<Address name=\"HOST1\" MAC=\"001122334455\" M4host=\"\" M4instance=\"\" IP=\"10.0.0.5\" DNSsuffix=\"LAN\" current=\"True\"/>";
        private const string Company = "<Database server=\"SQL1\" company=\"ACME\" name=\"Company1\" companyname=\"ACME srl\" taxidnumber=\"IT01\" fiscalcode=\"F01\" current=\"True\"/>";

        /// <summary>Sends a RemoteConfig request as a client does (token-encrypted, URL-encoded XML) and opens the answer; null when it holds nothing.</summary>
        private static XmlElement RemoteConfig(ApiHost Api, string Action, string Xml)
        {
            string token = Api.GetString("/api/Tokens/token");
            string body = JsonValue.Create(HttpUtility.UrlEncode(Enc(Xml, token))).ToJsonString();
            HttpResponseMessage response = Api.Http.PostAsync(Api.BaseUrl + "/api/RemoteConfig/" + Action + "?Token=" + Uri.EscapeDataString(token),
                                                              new StringContent(body, Encoding.UTF8, "application/json")).Result;
            var answer = new XmlDocument();
            answer.LoadXml(HttpUtility.UrlDecode(response.Content.ReadAsStringAsync().Result));
            if (string.IsNullOrEmpty(answer.DocumentElement.InnerText)) return null;
            var inner = new XmlDocument();
            inner.LoadXml(K2Crypt.DecryptString(answer.DocumentElement.InnerText, token, null, null));
            return inner.DocumentElement;
        }

        [Fact]
        public void RemoteConfigTokenRenewsTheCallersToken()
        {
            string token = Api.GetString("/api/Tokens/token");
            Assert.Equal(token, Api.GetString("/api/RemoteConfig/token?Address=127.0.0.1"));
        }

        [Fact]
        public void GetConfigurationAnswersFromTheConfigurationAndTellsItIsDisabled()
        {
            Configuration("C1000000-0000-0000-0000-000000000001", "SUB1", 2, 3,
                "INSERT INTO [EB_ConfigurationsCompanies] ([ConfigurationGUID],[CompanyGUID],[DBServer],[Name],[DBName]) VALUES ('C1000000-0000-0000-0000-000000000001','C-1','SQL1','O''BRIEN','Company2') " +
                "INSERT INTO [EB_ConfigurationsCompanies] ([ConfigurationGUID],[CompanyGUID],[DBServer],[Name],[DBName]) VALUES ('C1000000-0000-0000-0000-000000000001','C-2','SQL1','ZETA','Company3')");
            Configuration("C1000000-0000-0000-0000-000000000002", "SUB2", 1, 1,
                "UPDATE [EB_Configurations] SET [IsDisabled]='1', [DisableReason]='Unpaid' WHERE [ConfigurationGUID]='C1000000-0000-0000-0000-000000000002'");

            XmlElement answer = RemoteConfig(Api, "getconfiguration", Request("SUB1", "", Host, Company));
            Assert.Equal(("C1000000-0000-0000-0000-000000000001", "2", "3", null), (answer.GetAttribute("code"), answer.GetAttribute("maxHosts"), answer.GetAttribute("maxCompanies"), answer.Attributes["disabled"]?.Value));
            Assert.Equal("Mario Rossi", answer.SelectSingleNode("User/Info[@name='NAME']/@value").Value);
            Assert.Equal("5", answer.SelectSingleNode("Modules/Fragment[@name='NTCORE']/@maxUsers").Value);
            // the stored companies join the request's, a name with an apostrophe among them
            Assert.Equal(new[] { "ACME", "O'BRIEN", "ZETA" }, answer.SelectNodes("Companies/Database/@company").Cast<XmlNode>().Select(c => c.Value));

            Assert.Equal("Unpaid", RemoteConfig(Api, "getconfiguration", Request("SUB2", "", Host, Company)).GetAttribute("disabled"));
        }

        [Fact]
        public void UpdateConfigurationRefusesPastItsLimitsThenRecordsHostAndCompanyAndMailsTheEula()
        {
            const string code = "C1000000-0000-0000-0000-000000000003";
            Configuration(code, "SUB3", 1, 1);
            string twoHosts = Host + Host.Replace("HOST1", "HOST2").Replace("current=\"True\"", "");
            Assert.Null(RemoteConfig(Api, "updateconfiguration", Request("SUB3", "", twoHosts, Company)));
            Assert.Empty(Sql.Query("K2Config", $"SELECT [HostGUID] FROM [EB_ConfigurationsHosts] WHERE [ConfigurationGUID]='{code}'"));

            int before = m_Servers.Smtp.Mails().Count;
            XmlElement answer = RemoteConfig(Api, "updateconfiguration", Request("SUB3", "", Host, Company));
            Assert.Equal(code, answer.GetAttribute("code"));
            Assert.Equal(answer.GetAttribute("host"), Sql.Query("K2Config", $"SELECT [HostGUID] FROM [EB_ConfigurationsHosts] WHERE [ConfigurationGUID]='{code}' AND [HostName]='HOST1'").Single()[0]);
            Assert.Equal(answer.GetAttribute("company"), Sql.Query("K2Config", $"SELECT [CompanyGUID] FROM [EB_ConfigurationsCompanies] WHERE [ConfigurationGUID]='{code}' AND [Name]='ACME'").Single()[0]);
            Assert.Equal(("API tk", "1.0"), Sql.Query("K2Config", $"SELECT [PingService], [WebVersion] FROM [EB_Configurations] WHERE [ConfigurationGUID]='{code}'").Select(r => ((string)r[0], (string)r[1])).Single());
            // the new configuration is mailed with the EULA that the web stand-in serves
            MimeKit.MimeMessage mail = Assert.Single(m_Servers.Smtp.Mails().Skip(before));
            Assert.Contains(code, mail.Subject);
            MimeKit.MimePart eula = Assert.Single(mail.Attachments.OfType<MimeKit.MimePart>());
            Assert.Equal("EULA_AddOns.pdf", eula.FileName);
            using var pdf = new MemoryStream();
            eula.Content.DecodeTo(pdf);
            Assert.Equal(File.ReadAllBytes(Path.Combine(ApiHost.RepoRoot, "stubs/Web/data/www.vendor.example/AddOns/EULA_AddOns.pdf")), pdf.ToArray());
        }

        [Fact]
        public void RemoteApiAnswersTheAddressOfTheProvidersConfig()
        {
            var config = new XmlDocument();
            config.Load(Path.Combine(ApiHost.RepoRoot, "stubs/Web/data/www.provider.example/config.xml"));
            string token = Api.GetString("/api/Tokens/token");
            Assert.Equal(K2Crypt.DecryptConfigValue(config.DocumentElement.GetAttribute("RemoteAPI"), null, null),
                         K2Crypt.DecryptString(Api.GetString("/api/LocalConfig/remoteapi"), token, null, null));
        }

        [Fact]
        public void VerifyConfigurationConfirmsItsHostsAndMailsThroughBothMailers()
        {
            const string code = "C1000000-0000-0000-0000-000000000004";
            Configuration(code, "SUB4", 1, 1,
                $"INSERT INTO [EB_ConfigurationsInformations] ([ConfigurationGUID],[Name],[Value]) VALUES ('{code}','EMAILBACKGROUND','True') " +
                "INSERT INTO [MA_CustSupp] ([CustSuppType],[CustSupp],[CompanyName],[ContactPerson]) VALUES (3211264,'CUST-SUB4','ACME srl','Anna Bianchi') " +
                $"INSERT INTO [EB_ConfigurationsHosts] ([ConfigurationGUID],[HostGUID],[HostName],[MACAddress],[IPAddress],[DNSSuffix]) VALUES ('{code}','H-4','HOST1','001122334455','10.0.0.5','LAN') " +
                $"INSERT INTO [EB_ConfigurationsCompanies] ([ConfigurationGUID],[CompanyGUID],[DBServer],[Name],[DBName],[CompanyName],[TaxIdNumber],[FiscalCode]) VALUES ('{code}','C-4','SQL1','ACME','Company1','ACME srl','IT01','F01')");
            string hosts = Host.Replace("<Address ", "<Address ID=\"H-4\" ");
            string companies = Company.Replace("<Database ", "<Database ID=\"C-4\" ");

            using ApiHost aim = m_Servers.Start(true);
            foreach (ApiHost api in new[] { Api, aim })
            {
                int before = m_Servers.Smtp.Mails().Count;
                XmlElement verified = RemoteConfig(api, "verifyconfiguration", Request("SUB4", " ID=\"" + code + "\"", hosts, companies));
                Assert.Equal("True", verified.GetAttribute("Verified"));
                Assert.True(DateTime.Parse(verified.GetAttribute("Expiry")) > DateTime.Now.AddHours(100));
                MimeKit.MimeMessage mail = Assert.Single(m_Servers.Smtp.Mails().Skip(before));
                Assert.Contains(mail.To.Mailboxes, m => m.Address == "mario@acme.example");
                Assert.Equal("Configuration of AddOns checked (" + code + ")", mail.Subject);
                Assert.StartsWith("Dear ACME srl,", mail.TextBody);
            }

            // past maxHosts the configuration gets no validity: it expires at once
            XmlElement refused = RemoteConfig(Api, "verifyconfiguration", Request("SUB4", " ID=\"" + code + "\"", hosts + Host.Replace("HOST1", "HOST2").Replace(" current=\"True\"", ""), companies));
            Assert.True(DateTime.Parse(refused.GetAttribute("Expiry")) <= DateTime.Now);
        }
    }
}
