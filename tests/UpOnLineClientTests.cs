using System.Diagnostics;
using Xunit;

namespace Tests
{
    public class UpOnLineClientTests
    {
        /// <summary>Runs the UP.OnLine client's tests under Mono against the K2 Server and UP OnLine APIs behind one IIS-like host.</summary>
        [Fact]
        public void TheClientsTestsPassUnderMono()
        {
            using var servers = new UpOnLineApiTests.Servers();
            string log = Path.Combine(servers.Up.Folder, "done-1.log.xml");
            File.WriteAllText(log, "<Log><Message>Done</Message></Log>");
            servers.Sql.Run("Company1", "INSERT INTO [UP_OnLine_Requests] ([RequestDate],[RequestGUID],[Login],[Job],[ResponseDone],[ResponseLogFile]) " +
                                        $"VALUES ('2026-12-01T08:00:00','DONE-1','k2admin','J1','1','{log}')");
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(servers.Up.Folder, "windows", "services")).FullName, "UPRequestHandlerWeb.service"), "Running");
            using var front = new IisFront(servers.K2, servers.Up);

            MonoTestsRun.Passes("UPOnLineClientTests", MonoTestsRun.Build, ("UPONLINE_HOST", front.Host));
        }
    }

    /// <summary>The IIS stand-in (stubs/IIS/nginx.conf) on a free port, in front of the given K2 Server and UP OnLine APIs.</summary>
    public sealed class IisFront : IDisposable
    {
        public readonly string Host;
        private readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iis-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly Process m_Process;

        public IisFront(ApiHost K2, ApiHost Up)
        {
            int port = ApiHost.FreePort();
            Host = "127.0.0.1:" + port;
            string conf = File.ReadAllText(Path.Combine(ApiHost.RepoRoot, "stubs", "IIS", "nginx.conf"))
                .Replace("127.0.0.1:5100", Host).Replace("http://127.0.0.1:5101", K2.BaseUrl).Replace("http://127.0.0.1:5102", Up.BaseUrl);
            File.WriteAllText(Path.Combine(m_Folder, "nginx.conf"), conf);
            m_Process = Process.Start(new ProcessStartInfo("nginx", new[] { "-p", m_Folder, "-c", Path.Combine(m_Folder, "nginx.conf"), "-g", "daemon off;" })
            { RedirectStandardOutput = true, RedirectStandardError = true });
            ApiHost.WaitForPort(m_Process, port, "nginx");
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit();
            Directory.Delete(m_Folder, true);
        }
    }
}
