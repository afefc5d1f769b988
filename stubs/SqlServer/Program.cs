// SQL Server stand-in: a TDS listener on 127.0.0.1 whose databases are SQLite files made from the suite's T-SQL schema scripts.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace SqlServerStandIn
{
    public sealed class Server
    {
        public readonly Dictionary<string, string> Logins = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> Databases = new(StringComparer.OrdinalIgnoreCase);
        public X509Certificate2 Certificate;
    }

    public static class Program
    {
        private const string Usage =
            "usage: SqlServer --port N --data DIR [--cert server.crt --key server.key] --login NAME:PASSWORD ... --database NAME=SCRIPT.sql[,SCRIPT.sql] ...";

        public static int Main(string[] args)
        {
            var server = new Server();
            int port = 14330;
            string data = "sqldata", cert = null, key = null;
            var scripts = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); break;
                    case "--data": data = value; break;
                    case "--cert": cert = value; break;
                    case "--key": key = value; break;
                    case "--login": server.Logins[value.Substring(0, value.IndexOf(':'))] = value.Substring(value.IndexOf(':') + 1); break;
                    case "--database": scripts[value.Substring(0, value.IndexOf('='))] = value.Substring(value.IndexOf('=') + 1).Split(','); break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }
            if (scripts.Count == 0 || server.Logins.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            if (cert != null) server.Certificate = X509Certificate2.CreateFromPemFile(cert, key);

            Directory.CreateDirectory(data);
            foreach (var (name, files) in scripts)
            {
                string file = Path.GetFullPath(Path.Combine(data, name + ".db"));
                server.Databases[name] = file;
                if (File.Exists(file)) continue;
                using var engine = new SqlEngine(file);
                foreach (string script in files) engine.RunScript(File.ReadAllText(script));
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new TdsSession(server).Run(client)) { IsBackground = true }.Start();
            }
        }
    }
}
