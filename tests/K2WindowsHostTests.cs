using System.Net.Http.Json;
using MideNex;
using Xunit;

namespace Tests
{
    public class K2WindowsHostTests : IDisposable
    {
        private readonly string m_App = Path.Combine(Path.GetTempPath(), "k2app-" + Guid.NewGuid().ToString("N"));
        private readonly ApiHost m_Api;

        public K2WindowsHostTests()
        {
            Directory.CreateDirectory(Path.Combine(m_App, "App_Data"));
            m_Api = new ApiHost("K2_ServerAPI", "K2ServerAPI.dll", K2ServerApiTests.Custom,
                "{\"settings\":{\"apppathM4GO\":" + System.Text.Json.JsonSerializer.Serialize(m_App) +
                ",\"appdatapath\":" + System.Text.Json.JsonSerializer.Serialize(Path.Combine(m_App, "App_Data")) + "}}");
        }

        public void Dispose()
        {
            m_Api.Dispose();
            Directory.Delete(m_App, true);
        }

        private string Windows(string Kind, string Name) => Path.Combine(Directory.CreateDirectory(Path.Combine(m_Api.Folder, "windows", Kind)).FullName, Name);
        private void Service(string Name, string Status) => File.WriteAllText(Windows("services", Name + ".service"), Status);
        private string ServiceStatus(string Name) => File.ReadAllText(Windows("services", Name + ".service")).Split(' ')[0];

        private bool CheckService(string token, string name) =>
            bool.Parse(m_Api.Http.PostAsJsonAsync(m_Api.BaseUrl + "/api/LocalConfig/checkservice", K2Crypt.EncryptString(name, token, null, null)).Result.Content.ReadAsStringAsync().Result);

        [Fact]
        public void CheckServiceFindsTheAnswerOfARunningServiceOnly()
        {
            Service("K2ConfigHandlerWeb", "Running");
            Service("UPRequestHandlerWeb", "Stopped");
            string token = m_Api.GetString("/api/Tokens/token");
            Assert.False(CheckService(token, "UPRequestHandlerWeb"));
            Assert.False(CheckService(token, "NoSuchService"));
            Assert.True(CheckService(token, "K2ConfigHandlerWeb"));
            Assert.Contains("\tK2ConfigHandlerWeb_interop\t8\t", File.ReadAllText(Windows("eventlog", "Resource Kit services.events")));
        }

        [Fact]
        public void ResyncSwitchesModulesEditsLicencesRecyclesAndRestartsWhatItStopped()
        {
            string modules = Directory.CreateDirectory(Path.Combine(m_App, "NorsaTra", "Solutions", "Modules")).FullName;
            foreach (string file in new[] { "CORE.csm", "EXTRA.csm", "OLD.disabledcsm", "REP.xml" }) File.WriteAllText(Path.Combine(modules, file), "");
            File.WriteAllText(Path.Combine(m_App, "App_Data", "NorsaTra.Licensed.config"),
                "<Licensed><Product><SalesModule name=\"CORE\"/><SalesModule name=\"EXTRA\"/></Product></Licensed>");
            File.WriteAllText(Path.Combine(m_App, "App_Data", "UPie.Licensed.config"), "<Licensed><Product><SalesModule name=\"UPX\"/></Product></Licensed>");
            foreach (string pool in new[] { "MA_INST1_LoginManagerAppPool", "zalvoRia x M4GO K2 Server API", "zalvoRia x M4GO UP OnLine API" })
                File.WriteAllText(Windows("iis", pool + ".apppool"), "");
            Service("K2ConfigHandler4", "Running");
            Service("UPNotifyHandler4", "Running");
            Service("UPRequestHandler4", "Stopped");

            string token = m_Api.GetString("/api/Tokens/token");
            string query = "?M4GO=true&ResetK2Server=true&ResetUPOnLine=true&Instance=" + Uri.EscapeDataString(K2Crypt.EncryptString("INST1", token, null, null));
            var names = new[] { "core", "old" }.Select(n => K2Crypt.EncryptString(n, token, null, null)).ToArray();
            var response = m_Api.Http.PostAsJsonAsync(m_Api.BaseUrl + "/api/LocalConfig/resync" + query, names).Result;
            Assert.Equal("true", response.Content.ReadAsStringAsync().Result);

            Assert.Equal(new[] { "CORE.csm", "EXTRA.disabledcsm", "OLD.csm", "REP.disabledxml" }, Directory.GetFiles(modules).Select(Path.GetFileName).OrderBy(f => f));
            Assert.DoesNotContain("EXTRA", File.ReadAllText(Path.Combine(m_App, "App_Data", "NorsaTra.Licensed.config")));
            Assert.False(File.Exists(Path.Combine(m_App, "App_Data", "UPie.Licensed.config")));
            foreach (string pool in new[] { "MA_INST1_LoginManagerAppPool", "zalvoRia x M4GO K2 Server API", "zalvoRia x M4GO UP OnLine API" })
                Assert.StartsWith("recycled ", File.ReadAllText(Windows("iis", pool + ".apppool")));

            Assert.Equal(("StartPending", "StartPending", "Stopped"), (ServiceStatus("K2ConfigHandler4"), ServiceStatus("UPNotifyHandler4"), ServiceStatus("UPRequestHandler4")));
        }
    }
}
