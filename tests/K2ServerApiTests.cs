using System.Net.Http.Json;
using System.Text.Json.Nodes;
using MideNex;
using Xunit;

namespace Tests
{
    public class K2ServerApiTests : IClassFixture<K2ServerApiTests.Server>
    {
        public const string Custom = "customsettings_MagoWebCustom.json";
        public const string PathBase = "/MagoWeb_K2_ServerAPI";

        /// <summary>The K2 Server API with its own App_Data folder and web service settings.</summary>
        public class Server : ApiHost
        {
            public static readonly string AppData = Path.Combine(Path.GetTempPath(), "k2appdata-" + Guid.NewGuid().ToString("N"));

            public Server() : base("K2_ServerAPI", "K2ServerAPI.dll", Custom, Settings()) { }

            private static string Settings()
            {
                Directory.CreateDirectory(AppData);
                File.WriteAllText(Path.Combine(AppData, "UserInfo.config"),
                    "<UserInfo><Name>Mario Rossi</Name><Company>Acme srl</Company><ActivityCode>X1</ActivityCode><Email>mario@acme.example</Email><Fax></Fax></UserInfo>");
                return new JsonObject
                {
                    ["settings"] = new JsonObject
                    {
                        ["appdatapath"] = AppData,
                        ["K2_Server"] = new JsonObject { ["baseurl"] = "http://old.example/" },
                        ["M4GOLoginManager"] = new JsonObject { ["baseurl"] = "http://mago.example/LoginManager/LoginManager.asmx" },
                        ["M4GOTbServices"] = new JsonObject { ["baseurl"] = "http://mago.example/TbServices/TbServices.asmx" },
                        ["M4GOLockManager"] = new JsonObject { ["baseurl"] = "http://mago.example/LockManager/LockManager.asmx" },
                        ["MagoWebSubscriptions"] = new JsonArray(new JsonObject { ["subscription"] = "SUB1", ["baseurl"] = "http://mago.example/SUB1/" })
                    }
                }.ToJsonString();
            }

            public override void Dispose()
            {
                base.Dispose();
                Directory.Delete(AppData, true);
            }
        }

        private readonly Server m_Server;
        public K2ServerApiTests(Server server) { m_Server = server; }

        private string Token() => m_Server.GetString("/api/Tokens/token");
        private static string Dec(JsonNode value, string token) => K2Crypt.DecryptString((string)value, token, null, null);
        private static string Enc(string value, string token) => K2Crypt.EncryptString(value, token, null, null);

        [Fact]
        public void TokenIsIssuedToAnAllowedAddressAndRenewed()
        {
            string token = Token();
            Assert.True(Guid.TryParse(token, out _));
            Assert.Equal(token, m_Server.GetString(PathBase + "/api/Tokens/token"));
        }

        [Fact]
        public void TokenIsRefusedOutsideTheRuleAndGatedCallsGetNothing()
        {
            string custom = "{\"settings\":{\"requests\":{\"Tokens\":{\"token\":{\"local\":false,\"ips\":[{\"address\":\"192.0.2.0\",\"mask\":\"255.255.255.0\",\"allow\":true}]}}}}}";
            using var refusing = new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", Custom, custom);
            Assert.Equal("", refusing.GetString("/api/Tokens/token"));
            // an address inside the rule only renews a token it already has: none is issued to it
            string remote = Uri.EscapeDataString(K2Crypt.EncryptConfigValue("192.0.2.10", null, null));
            Assert.Equal("", refusing.GetString("/api/Tokens/token?RemoteAddress=" + remote));
            Assert.Null(JsonNode.Parse(refusing.GetString("/api/LocalConfig/host"))["name"]);
        }

        [Fact]
        public void PingRewritesTheCustomSettingsOnlyFromSetupUnderItsPathBase()
        {
            string file = Path.Combine(m_Server.Folder, Custom);
            Assert.Equal("true", m_Server.GetString("/api/Ping/ping"));
            Assert.Equal("true", m_Server.GetString("/api/Ping/ping?From=AOsetup2C"));
            Assert.NotNull(JsonNode.Parse(File.ReadAllText(file))["settings"]["M4GOLockManager"]);

            Assert.Equal("true", m_Server.GetString(PathBase + "/api/Ping/ping?From=AOsetup2C"));
            JsonNode settings = JsonNode.Parse(File.ReadAllText(file))["settings"];
            Assert.Equal("http://old.example/", (string)settings["K2_Server"]["baseurl"]);
            Assert.Null(settings["M4GOLoginManager"]);
            Assert.Null(settings["M4GOLockManager"]);

            Assert.Equal("true", m_Server.GetString(PathBase + "/api/Ping/ping?From=AOsetup2C&Force=true"));
            settings = JsonNode.Parse(File.ReadAllText(file))["settings"];
            Assert.Equal(m_Server.BaseUrl + PathBase + "/", (string)settings["K2_Server"]["baseurl"]);
            Assert.Equal("SUB1", (string)settings["MagoWebSubscriptions"][0]["subscription"]);
        }

        [Fact]
        public void HostAndUserAreReadAndEncryptedWithTheToken()
        {
            string token = Token();
            JsonNode host = JsonNode.Parse(m_Server.GetString("/api/LocalConfig/host"));
            Assert.Equal(System.Net.Dns.GetHostName().ToUpper(), Dec(host["name"], token));

            JsonArray user = JsonNode.Parse(m_Server.GetString("/api/LocalConfig/user")).AsArray();
            var infos = user.ToDictionary(i => Dec(i["name"], token), i => Dec(i["value"], token));
            Assert.Equal(new Dictionary<string, string> { ["NAME"] = "MARIO ROSSI", ["COMPANY"] = "ACME SRL", ["EMAIL"] = "MARIO@ACME.EXAMPLE" }, infos);
        }

        [Fact]
        public void CheckEscapeRefusesAWrongCode()
        {
            string token = Token();
            string query = "?ConfigurationID=" + Uri.EscapeDataString(Enc(Guid.NewGuid().ToString(), token)) +
                           "&HostID=" + Uri.EscapeDataString(Enc(Guid.NewGuid().ToString(), token)) +
                           "&ClientToken=0123456789&EscapeTo=" + DateTime.Today.AddDays(3).ToString("yyyy-MM-dd");
            Assert.Equal("false", m_Server.GetString("/api/LocalConfig/checkescape" + query + "&ServerToken=ABCdef0123"));
            Assert.Equal("false", m_Server.GetString("/api/LocalConfig/checkescape" + query.Replace("0123456789", "01234x6789") + "&ServerToken=ABCdef0123"));
        }

        [Fact]
        public void CalLocksGoUpToMaxUsersThenRefuseUntilUnlocked()
        {
            string token = Token();
            string app = "\"" + Enc("CALTEST", token) + "\"";
            bool Lock(string user) => bool.Parse(m_Server.Http.PostAsync(m_Server.BaseUrl + "/api/LocalConfig/lockcal?MaxUsers=2&User=" + Uri.EscapeDataString(Enc(user, token)),
                new StringContent(app, System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

            Assert.True(Lock("ANNA"));
            Assert.True(Lock("BRUNO"));
            Assert.False(Lock("CARLO"));
            Assert.True(Lock("ANNA"));

            JsonNode locked = JsonNode.Parse(m_Server.GetString("/api/LocalConfig/lockedcals")).AsArray().Single(a => Dec(a["name"], token) == "CALTEST");
            Assert.Equal(new[] { "ANNA", "BRUNO" }, locked["users"].AsArray().Select(u => Dec(u["name"], token)).OrderBy(n => n));

            var unlock = m_Server.Http.PostAsJsonAsync(m_Server.BaseUrl + "/api/LocalConfig/unlockcal", Enc("ANNA", token)).Result;
            Assert.Equal("true", unlock.Content.ReadAsStringAsync().Result);
            Assert.True(Lock("CARLO"));
        }

        [Fact]
        public void WebServiceSettingsAreServedEncrypted()
        {
            string token = Token();
            Assert.Equal("http://mago.example/LoginManager/LoginManager.asmx", Dec(JsonNode.Parse(m_Server.GetString("/api/LocalConfig/loginmanager"))["baseurl"], token));
            Assert.Equal("http://mago.example/TbServices/TbServices.asmx", Dec(JsonNode.Parse(m_Server.GetString("/api/LocalConfig/tbservices"))["baseurl"], token));
            Assert.Equal("http://mago.example/LockManager/LockManager.asmx", Dec(JsonNode.Parse(m_Server.GetString("/api/LocalConfig/lockmanager"))["baseurl"], token));
            Assert.Equal("http://mago.example/SUB1/", Dec(JsonNode.Parse(m_Server.GetString("/api/LocalConfig/subscriptionurl?Subscription=sub1"))["baseurl"], token));
            Assert.Null(JsonNode.Parse(m_Server.GetString("/api/LocalConfig/subscriptionurl?Subscription=NONE"))["baseurl"]);
        }
    }
}
