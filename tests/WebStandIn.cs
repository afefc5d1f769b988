using System.Diagnostics;

namespace Tests
{
    /// <summary>The web stand-in (stubs/Web/proxy.py), the proxy to the code's fixed outside addresses, on a free loopback port.</summary>
    public sealed class WebStandIn : IDisposable
    {
        public readonly int Port = ApiHost.FreePort();
        public string Url => "http://127.0.0.1:" + Port;
        private readonly Process m_Process;

        public WebStandIn()
        {
            m_Process = Process.Start(new ProcessStartInfo("python3", new[] { Path.Combine(ApiHost.RepoRoot, "stubs", "Web", "proxy.py"), Port.ToString() })
            { RedirectStandardOutput = true, RedirectStandardError = true });
            ApiHost.WaitForPort(m_Process, Port, "proxy.py");
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit();
        }
    }
}
