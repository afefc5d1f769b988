using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// Starts one of the suite's ASP.NET programs from a copy of its build output, with its own custom settings file
    /// (when given) and any other file Prepare writes in the copy, on a free loopback port, and stops it when disposed;
    /// with a Proxy, it reaches the outside addresses through it (HTTP_PROXY / HTTPS_PROXY) and this machine directly.
    /// </summary>
    public class ApiHost : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "apihost-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseUrl;
        public readonly HttpClient Http = new HttpClient();
        private readonly Process m_Process;

        public ApiHost(string ProjectFolder, string Dll, string CustomFile, string CustomJson, Action<string> Prepare = null, string Proxy = null)
        {
            CopyFolder(Path.Combine(RepoRoot, ProjectFolder, "bin", Configuration, "net10.0"), Folder);
            if (CustomFile != null) File.WriteAllText(Path.Combine(Folder, CustomFile), CustomJson);
            Prepare?.Invoke(Folder);

            int port = FreePort();
            BaseUrl = "http://127.0.0.1:" + port;
            var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(Folder, Dll), "--urls", BaseUrl })
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["WINDOWS_STANDIN_STATE"] = Path.Combine(Folder, "windows");
            if (Proxy != null)
            {
                start.Environment["HTTP_PROXY"] = start.Environment["HTTPS_PROXY"] = Proxy;
                start.Environment["NO_PROXY"] = "127.0.0.1,localhost";
            }
            m_Process = Process.Start(start);

            WaitForPort(m_Process, port, Dll);
        }

        /// <summary>Waits until the started program accepts connections on its port.</summary>
        public static void WaitForPort(Process Started, int Port, string Name)
        {
            Started.BeginOutputReadLine();
            Started.BeginErrorReadLine();
            for (DateTime until = DateTime.Now.AddSeconds(60); ; Thread.Sleep(200))
            {
                if (Started.HasExited) throw new InvalidOperationException(Name + " exited with " + Started.ExitCode);
                if (DateTime.Now > until) throw new TimeoutException(Name + " did not start");
                try
                {
                    using var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException) { }
            }
        }

        /// <summary>The configuration the tests were built in, and so the programs they start.</summary>
        public static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        public string GetString(string PathAndQuery)
        {
            return Http.GetStringAsync(BaseUrl + PathAndQuery).Result;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Program.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static void CopyFolder(string From, string To)
        {
            foreach (string dir in Directory.GetDirectories(From, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(From, To));
            Directory.CreateDirectory(To);
            foreach (string file in Directory.GetFiles(From, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(From, To), true);
        }

        public virtual void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit();
            Http.Dispose();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
