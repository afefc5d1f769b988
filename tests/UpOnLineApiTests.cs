using System.Net.Http.Json;
using System.Text.Json.Nodes;
using MideNex;
using Xunit;

namespace Tests
{
    public class UpOnLineApiTests : IClassFixture<UpOnLineApiTests.Servers>
    {
        public const string Custom = "customsettings_MagoWebCustom.json";

        /// <summary>The UP OnLine API on the K2 Server API and the SQL stand-in, with one UP OnLine company (ACME) and one without it (NOUP).</summary>
        public sealed class Servers : IDisposable
        {
            public readonly SqlServerHost Sql = new SqlServerHost();
            public readonly ApiHost K2;
            public readonly ApiHost Up;

            public Servers()
            {
                string password = K2Crypt.EncryptConfigValue(SqlServerHost.Password, null, null);
                K2 = new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", K2ServerApiTests.Custom,
                    new JsonObject { ["settings"] = new JsonObject { ["syssql"] = new JsonObject { ["server"] = Sql.Server, ["database"] = "MagoSystem", ["login"] = SqlServerHost.Login, ["password"] = password } } }.ToJsonString());
                Up = new ApiHost("UP_OnLineAPI", "UPOnLineAPI.dll", Custom,
                    new JsonObject { ["settings"] = new JsonObject { ["K2_Server"] = new JsonObject { ["baseurl"] = K2.BaseUrl + "/" } } }.ToJsonString());
                Sql.Run("MagoSystem",
                    "INSERT INTO [MSD_Providers] ([ProviderId],[Provider]) VALUES (1,'SQLOLEDB') " +
                    "INSERT INTO [MSD_Logins] ([LoginId],[Login]) VALUES (7,'k2admin') " +
                    $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner]) VALUES (1,'ACME',1,'{Sql.Server}','Company1',7) " +
                    $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner]) VALUES (2,'NOUP',1,'{Sql.Server}','Company2',7)");
                Sql.Run("Company1",
                    "INSERT INTO [TB_DBMark] ([Application],[AddOnModule],[DBRelease],[Status]) VALUES ('SpeedUP','UP_OnLine',60,'1') " +
                    "INSERT INTO [RM_Workers] ([WorkerID],[Branch],[CompanyLogin]) VALUES (5,'MAIN','k2admin') " +
                    "INSERT INTO [K2_Parameters_UP_OnLine] ([ParametersBranch],[ParametersWorker],[NotifyFailure],[ImportOnService]) VALUES ('*',0,'1','1') " +
                    "INSERT INTO [UP_Jobs] ([Code],[Description],[Parameters]) VALUES ('J1','Import items','view=items') " +
                    "INSERT INTO [UP_Tasks] ([Code],[TaskUser]) VALUES ('T1','k2admin') " +
                    "INSERT INTO [UP_TasksSteps] ([Code],[Step],[Job],[OnFail],[OnSuccess]) VALUES ('T1',1,'J1',0,2) " +
                    "INSERT INTO [UP_TasksSteps] ([Code],[Step],[Job],[OnFail],[OnSuccess]) VALUES ('T1',2,'J1',0,0)");
            }

            public void Dispose()
            {
                Up.Dispose();
                K2.Dispose();
                Sql.Dispose();
            }
        }

        private readonly Servers m_Servers;
        private ApiHost Up => m_Servers.Up;
        public UpOnLineApiTests(Servers servers) { m_Servers = servers; }

        /// <summary>The caller's token: the K2 Server gives it, the UP OnLine API asks the K2 Server for it again.</summary>
        private string Token() => m_Servers.K2.GetString("/api/Tokens/token");
        private static string Dec(JsonNode value, string token) => value == null ? null : K2Crypt.DecryptString((string)value, token, null, null);
        private static string Enc(string value, string token) => K2Crypt.EncryptString(value, token, null, null);

        [Fact]
        public void CompaniesComeWithTheirWorkerOrTheErrorValue()
        {
            // a company whose database cannot be opened
            Sql.Run("MagoSystem", $"INSERT INTO [MSD_Companies] ([CompanyId],[Company],[ProviderId],[CompanyDBServer],[CompanyDBName],[CompanyDBOwner]) VALUES (3,'GONE',1,'{Sql.Server}','Company9',7)");
            string token = Token();
            var companies = JsonNode.Parse(Up.GetString("/api/Companies/get?User=k2admin&CheckRequests=true")).AsArray()
                .ToDictionary(c => Dec(c["company"], token));
            JsonNode acme = companies["ACME"];
            Assert.Equal((0, 5, "MAIN", true), ((int)acme["error"], (int)acme["workerid"], Dec(acme["workerbranch"], token), (bool)acme["importRequest"]));
            Assert.Equal((101, 101), ((int)companies["GONE"]["error"], (int)companies["NOUP"]["error"]));
        }

        [Fact]
        public void PingWritesTheCustomSettingsFromSetup()
        {
            string file = Path.Combine(Up.Folder, Custom);
            string k2 = m_Servers.K2.BaseUrl + "/";
            Assert.Equal("true", Up.GetString("/MagoWeb_UP_OnLineAPI/api/Ping/ping?From=AOsetup2C"));
            JsonNode settings = JsonNode.Parse(File.ReadAllText(file))["settings"];
            Assert.Equal((k2, Up.BaseUrl + "/MagoWeb_UP_OnLineAPI/"), ((string)settings["K2_Server"]["baseurl"], (string)settings["UP_OnLine"]["baseurl"]));

            Assert.Equal("true", Up.GetString("/MagoWeb_UP_OnLineAPI/api/Ping/ping?From=AOsetup2C&Force=true"));
            Assert.Equal(Up.BaseUrl + "/MagoWeb_K2_ServerAPI/", (string)JsonNode.Parse(File.ReadAllText(file))["settings"]["K2_Server"]["baseurl"]);
            // an installation without its custom settings file yet
            File.Delete(file);
            Assert.Equal("true", Up.GetString("/MagoWeb_UP_OnLineAPI/api/Ping/ping?From=AOsetup2C"));
            Assert.Equal(Up.BaseUrl + "/MagoWeb_K2_ServerAPI/", (string)JsonNode.Parse(File.ReadAllText(file))["settings"]["K2_Server"]["baseurl"]);
            File.WriteAllText(file, new JsonObject { ["settings"] = new JsonObject { ["K2_Server"] = new JsonObject { ["baseurl"] = k2 } } }.ToJsonString());
        }

        [Fact]
        public void RequestsServiceIsControlled()
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Up.Folder, "windows", "services")).FullName, "UPRequestHandlerWeb.service"), "Running");
            string token = Token();
            (int, string) Status(JsonNode s) => ((int)s["code"], Dec(s["description"], token));
            JsonNode Post(string action) => JsonNode.Parse(Up.Http.PostAsync(Up.BaseUrl + "/api/Requests/" + action + "?WaitStatusMinutes=1", null).Result.Content.ReadAsStringAsync().Result);

            Assert.Equal((4, "Running"), Status(JsonNode.Parse(Up.GetString("/api/Requests/servicestatus"))));
            Assert.Equal((7, "Paused"), Status(Post("pauseservice")));
            Assert.Equal((4, "Running"), Status(Post("continueservice")));
            Assert.Equal((1, "Stopped"), Status(Post("stopservice")));
            Assert.Equal((1, "Stopped"), Status(Post("stopservice")));
            Assert.Equal((4, "Running"), Status(Post("startservice")));
        }
    
        private SqlServerHost Sql => m_Servers.Sql;
        private string PostJson(string path, JsonNode body) =>
            Up.Http.PostAsync(Up.BaseUrl + path, new StringContent(body.ToJsonString(), System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

        [Fact]
        public void RequestsArePostedListedLoggedRetriedAndDeleted()
        {
            string token = Token();
            Assert.Equal("true", PostJson("/api/Requests/post", new JsonObject
            {
                ["company"] = Enc("ACME", token), ["user"] = Enc("k2admin", token), ["job"] = Enc("J1", token), ["description"] = Enc("Import items", token),
                ["Filters"] = new JsonObject { ["viewlike"] = Enc("ITEMS%", token), ["Category"] = new JsonObject { ["from"] = Enc("A", token), ["to"] = Enc("M", token) } },
                ["Settings"] = new JsonObject { ["skipexisting"] = true, ["maxrecords"] = 100 },
                ["parameters"] = Enc("p=1", token)
            }));
            object[] row = Sql.Query("Company1", "SELECT [RequestDate],[RequestGUID],[Login],[Job],[Flt_ViewNameLike],[Flt_FromCategory],[Set_SkipExistingDocuments],[Set_MaxRecords],[Parameters] FROM [UP_OnLine_Requests] WHERE [Job]='J1' AND [Description]='Import items'").Single();
            Assert.Equal(new object[] { "k2admin", "J1", "ITEMS%", "A", "1", 100, "p=1" }, row.Skip(2));
            var date = ((DateTime)row[0]).ToString("s");
            string guid = (string)row[1];

            Sql.Run("Company1", $"INSERT INTO [TB_Locks] ([user],[process],[table],[key]) VALUES ('svc','UPRequestHandler','UP_OnLine_Requests','{guid}')");
            var listed = JsonNode.Parse(Up.GetString("/api/Requests/get?Company=ACME&User=k2admin")).AsArray();
            JsonNode todo = listed.Single(r => Dec(r["guid"], token) == guid);
            Assert.Equal((true, "J1", (string)null), ((bool)todo["locked"], Dec(todo["job"], token), (string)todo["response"]?.ToJsonString()));
            Assert.Equal(1, (int)listed.Single(r => (bool)r["totals"])["totalToDo"]);

            string log = Path.Combine(Up.Folder, "request.log.xml");
            File.WriteAllText(log, "<Log><Error>Item A01 refused</Error></Log>");
            Sql.Run("Company1", $"UPDATE [UP_OnLine_Requests] SET [ResponseDone]='1', [ResponseDate]='{DateTime.Now:s}', [ResponseLogErrors]=1, [ResponseLogFile]='{log}' WHERE [RequestGUID]='{guid}'");
            string xml = Up.GetString("/api/Requests/log?Company=ACME&Date=" + date + "&GUID=" + guid);
            Assert.Equal("<Log><Error>Item A01 refused</Error></Log>", K2Crypt.DecryptString(xml, token, null, null));
            listed = JsonNode.Parse(Up.GetString("/api/Requests/get?Company=ACME")).AsArray();
            Assert.Equal(1, (int)listed.Single(r => Dec(r["guid"], token) == guid)["response"]["errors"]);
            Assert.Equal(1, (int)listed.Single(r => (bool)r["totals"])["totalFailed"]);

            Assert.Equal("true", PostJson("/api/Requests/retry", new JsonObject { ["company"] = Enc("ACME", token), ["guid"] = Enc(guid, token), ["date"] = date, ["runat"] = "2026-12-24T22:00:00" }));
            Assert.Equal(new object[] { "0", new DateTime(2026, 12, 24, 22, 0, 0) }, Sql.Query("Company1", $"SELECT [ResponseDone],[RunAtDate] FROM [UP_OnLine_Requests] WHERE [RequestGUID]='{guid}'").Single());

            Assert.Equal("true", PostJson("/api/Requests/delete?Company=" + Uri.EscapeDataString(Enc("ACME", token)) + "&Date=" + date, JsonValue.Create(Enc(guid, token))));
            Assert.Empty(Sql.Query("Company1", $"SELECT [RequestGUID] FROM [UP_OnLine_Requests] WHERE [RequestGUID]='{guid}'"));
        }

        [Fact]
        public void TasksAreListedWithTheirStepsAndRunAsRequests()
        {
            string token = Token();
            JsonNode task = Assert.Single(JsonNode.Parse(Up.GetString("/api/Tasks/get?Company=ACME")).AsArray());
            Assert.Equal(("ACME", "T1"), (Dec(task["company"], token), Dec(task["task"], token)));
            Assert.Equal(new[] { (1, "J1", 2), (2, "J1", 0) }, task["steps"].AsArray().Select(s => ((int)s["step"], Dec(s["job"], token), (int)s["onsuccess"])));

            Assert.Equal("true", PostJson("/api/Tasks/post", new JsonObject
            {
                ["company"] = Enc("ACME", token), ["task"] = Enc("T1", token), ["runat"] = "2026-12-20T06:00:00", ["updaterun"] = true, ["nextstep"] = 1
            }));
            Assert.Equal(new object[] { "J1", "Import items", 2, new DateTime(2026, 12, 20, 6, 0, 0) },
                Sql.Query("Company1", "SELECT [Job],[Description],[JobSuccessTaskStep],[RunAtDate] FROM [UP_OnLine_Requests] WHERE [RequestGUID]='§T1§1'").Single());
            Assert.Equal(new object[] { new DateTime(2026, 12, 20, 6, 0, 0), new DateTime(2026, 12, 21, 6, 0, 0) },
                Sql.Query("Company1", "SELECT [PrevRun],[NextRun] FROM [UP_Tasks] WHERE [Code]='T1'").Single());
        }
    }
}
