using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Schema;
using MeldeVia.Xml;
using MideNex;
using Xunit;

namespace Tests
{
    public class LibrariesTests
    {
        private static string Temp() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lib-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void K2SettingsSavedByTheMeldeViaExampleKeepTheOtherCustomValuesAndAreReadBackByTheK2ServerApi()
        {
            string folder = Temp();
            string appsettings = Path.Combine(folder, "appsettings.json"), custom = Path.Combine(folder, K2ServerApiTests.Custom);
            File.Copy(Path.Combine(ApiHost.RepoRoot, "K2_ServerAPI", "appsettings.json"), appsettings);
            File.WriteAllText(custom, "{\"settings\":{\"appdatapath\":\"/tmp\",\"K2_Server\":{\"timeoutminutes\":9},\"M4GOLockManager\":{\"baseurl\":\"http://old.example/LockManager.asmx\"}}}");
            const string lockManager = "http://mago.example/LockManager/LockManager.asmx";
            string Example(string Target = null)
            {
                var start = new System.Diagnostics.ProcessStartInfo("dotnet", new[] { Path.Combine(ApiHost.RepoRoot, "examples", "MeldeViaServer", "bin", ApiHost.Configuration, "net10.0", "MeldeViaServerExample.dll"), appsettings, Target ?? custom, lockManager }) { RedirectStandardOutput = true };
                using var example = System.Diagnostics.Process.Start(start);
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                return output;
            }

            Assert.Contains("saved to " + custom, Example());
            Assert.Contains("nothing to save", Example());
            var saved = MeldeVia.Server.K2SettingsAPI.Load(appsettings, null, custom, null);
            Assert.Equal(("/tmp", 9, lockManager), (saved.appdatapath, saved.K2_Server.timeoutminutes, saved.M4GOLockManager.baseurl));

            using var api = new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", K2ServerApiTests.Custom, File.ReadAllText(custom));
            string token = api.GetString("/api/Tokens/token");
            Assert.Equal(lockManager, K2Crypt.DecryptString((string)JsonNode.Parse(api.GetString("/api/LocalConfig/lockmanager"))["baseurl"], token, null, null));

            // a custom settings file that is still empty
            string empty = Path.Combine(folder, "empty.json");
            File.WriteAllText(empty, "");
            Assert.Contains("saved to " + empty, Example(empty));
            Assert.Equal(lockManager, (string)JsonNode.Parse(File.ReadAllText(empty))["settings"]["M4GOLockManager"]["baseurl"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UPSettingsSavedByMeldeViaAreReadBackByTheUPOnLineApi()
        {
            string folder = Temp();
            string appsettings = Path.Combine(folder, "appsettings.json"), custom = Path.Combine(folder, UpOnLineApiTests.Custom);
            File.Copy(Path.Combine(ApiHost.RepoRoot, "UP_OnLineAPI", "appsettings.json"), appsettings);
            File.WriteAllText(custom, "{\"settings\":{}}");
            using var k2 = new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", K2ServerApiTests.Custom, "{\"settings\":{}}");

            var settings = MeldeVia.Server.UPSettingsAPI.Load(appsettings, null, custom, null);
            Assert.Equal("http://127.0.0.1:5101/", settings.K2_Server.baseurl);
            settings.K2_Server.baseurl = k2.BaseUrl + "/";
            Assert.True(MeldeVia.Server.UPSettingsAPI.SaveTo(appsettings, null, custom, settings, custom));

            using var up = new ApiHost("UP_OnLineAPI", "UPOnLineAPI.dll", UpOnLineApiTests.Custom, File.ReadAllText(custom));
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(up.Folder, "windows", "services")).FullName, "UPRequestHandlerWeb.service"), "Running");
            string token = k2.GetString("/api/Tokens/token");
            Assert.Equal("Running", K2Crypt.DecryptString((string)JsonNode.Parse(up.GetString("/api/Requests/servicestatus"))["description"], token, null, null));

            // a custom settings file that is still empty
            string empty = Path.Combine(folder, "empty.json");
            File.WriteAllText(empty, "");
            Assert.True(MeldeVia.Server.UPSettingsAPI.SaveTo(appsettings, null, null, settings, empty));
            Assert.Equal(k2.BaseUrl + "/", (string)JsonNode.Parse(File.ReadAllText(empty))["settings"]["K2_Server"]["baseurl"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SchemaCacheValidatesDocumentsAndReportsABadSchema()
        {
            string folder = Temp();
            string schema = Path.Combine(folder, "order.xsd");
            File.WriteAllText(schema, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:order\" elementFormDefault=\"qualified\">" +
                                      "<xs:element name=\"Order\"><xs:complexType><xs:attribute name=\"code\" type=\"xs:int\" use=\"required\"/></xs:complexType></xs:element></xs:schema>");
            var cache = new K2XmlSchemaCache();
            Assert.True(cache.AddSchema(true, "Orders", "urn:order", schema));
            Assert.True(cache.HasSet(true, "Orders"));
            Assert.False(cache.HasSet(false, "Orders"));

            List<string> Validate(string xml)
            {
                var errors = new List<string>();
                var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = cache.GetSet(true, "Orders") };
                settings.ValidationEventHandler += (s, e) => errors.Add(e.Message);
                using (var reader = XmlReader.Create(new StringReader(xml), settings)) while (reader.Read()) { }
                return errors;
            }
            Assert.Empty(Validate("<Order xmlns=\"urn:order\" code=\"7\"/>"));
            Assert.NotEmpty(Validate("<Order xmlns=\"urn:order\" code=\"seven\"/>"));

            File.WriteAllText(Path.Combine(folder, "bad.xsd"), "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"A\" type=\"nothing\"/>");
            Assert.False(cache.AddSchema(false, "Bad", "urn:bad", Path.Combine(folder, "bad.xsd")));
            Assert.NotEmpty(cache.LastErrorMsg);
            Directory.Delete(folder, true);
        }
    
        [Fact]
        public void ServiceLogWritesTextAndArgumentsAndReportsALogItCannotWrite()
        {
            string name = "MideNexTest-" + Guid.NewGuid().ToString("N");
            string events = Path.Combine(Path.GetTempPath(), "windows-standin", "eventlog", name + ".events");
            var log = new K2ServiceLog(name, name);
            K2ServiceLog.LogError(log, null, "Test", "Json", "answer {\"code\":1}");
            K2ServiceLog.LogInformation(log, null, "Test", "Count", "{0} companies", 3);
            string[] written = File.ReadAllLines(events);
            Assert.Contains("\tanswer {\"code\":1} - Test.Json - ", written[0]);
            Assert.Contains("\t3 companies - Test.Count - ", written[1]);

            // a log that cannot be written: the failure comes back to the caller
            var broken = new K2ServiceLog(name + "-broken", name + "-broken");
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(events), name + "-broken.events"));
            Assert.ThrowsAny<Exception>(() => K2ServiceLog.LogError(broken, null, "Test", "Broken", "lost"));
        }

        [Fact]
        public void AMailWithAnAttachmentIsSentAgainWithIt()
        {
            using var smtp = new SmtpSink();
            foreach (bool aim in new[] { false, true })
            {
                var mail = new K2eMail
                {
                    useaim = aim,
                    from = new K2eMailAddress { address = "k2server@localhost" },
                    smtp = new K2eMailServer { host = "127.0.0.1", port = smtp.Port, ssl = false }
                };
                mail.AddAttachment("the configuration", "Cfg");
                for (int i = 0; i < 2; i++)
                    mail.Send(new[] { "licences@localhost" }, null, null, null, null, null, "Configuration", "See the attachment.", null, Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance).Wait();
            }
            List<MimeKit.MimeMessage> sent = smtp.Mails();
            Assert.Equal(4, sent.Count);
            Assert.All(sent, m => Assert.Equal("the configuration", ((MimeKit.TextPart)m.Attachments.Single()).Text));
        }

        [Fact]
        public void CheckServiceActionMailsWhenTheCheckedServiceIsNotWorking()
        {
            using var smtp = new SmtpSink();
            using var k2 = new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", K2ServerApiTests.Custom, "{\"settings\":{}}");
            string services = Directory.CreateDirectory(Path.Combine(k2.Folder, "windows", "services")).FullName;
            File.WriteAllText(Path.Combine(services, "UPNotifyHandlerWeb.service"), "Stopped");
            File.WriteAllText(Path.Combine(services, "UPRequestHandlerWeb.service"), "Running");

            var server = new K2WebService { baseurl = k2.BaseUrl + "/" };
            var mail = new K2eMail
            {
                from = new K2eMailAddress { address = "k2config@localhost" },
                smtp = new K2eMailServer { host = "127.0.0.1", port = smtp.Port }
            };
            var checks = new K2CheckWinService { to = new[] { new K2eMailAddress { address = "admin@localhost" } }, anyday = new K2CheckServiceDay() };
            var logger = Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
            // the checking service itself, stopped where this process looks for it, so that each action checks once
            string checking = "K2ConfigHandler-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "windows-standin", "services")).FullName, checking + ".service"), "Stopped");
            new K2CheckServiceAction(server, checking, "UPNotifyHandlerWeb", checks, mail, 3000, null, logger, false).Start(true);
            new K2CheckServiceAction(server, checking, "UPRequestHandlerWeb", checks, mail, 3000, null, logger, false).Start(true);
            Thread.Sleep(TimeSpan.FromSeconds(40));

            List<MimeKit.MimeMessage> sent = smtp.Mails();
            Assert.NotEmpty(sent);
            Assert.All(sent, m => Assert.Equal(("Service UPNotifyHandlerWeb not working", "admin@localhost"), (m.Subject, m.To.Mailboxes.Single().Address)));
        }
    }
}
