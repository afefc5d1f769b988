using System.Diagnostics;
using MideNex;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port with fresh copies of the suite's databases, and stops it when disposed.
    /// </summary>
    public sealed class SqlServerHost : IDisposable
    {
        public const string Login = "k2admin";
        public const string Password = "K2admin.2026";
        public readonly int Port = ApiHost.FreePort();
        public readonly string Server;
        private readonly string m_Data = Path.Combine(Path.GetTempPath(), "sqldata-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_Process;

        public SqlServerHost()
        {
            Server = "localhost," + Port;
            string root = ApiHost.RepoRoot;
            string cert = Path.Combine(root, "stubs", "SqlServer", "cert");
            var start = new ProcessStartInfo("dotnet", new[]
            {
                Path.Combine(root, "stubs", "SqlServer", "bin", ApiHost.Configuration, "net10.0", "SqlServer.dll"),
                "--port", Port.ToString(), "--data", m_Data,
                "--cert", Path.Combine(cert, "server.crt"), "--key", Path.Combine(cert, "server.key"),
                "--login", Login + ":" + Password,
                "--database", "MagoSystem=" + Path.Combine(root, "K2_ServerAPI", "sql", "MagoSystem.sql"),
                "--database", "K2Config=" + Path.Combine(root, "K2_ServerAPI", "sql", "K2Config.sql"),
                "--database", "Company1=" + Path.Combine(root, "UP_OnLineAPI", "sql", "Company.sql"),
                "--database", "Company2=" + Path.Combine(root, "UP_OnLineAPI", "sql", "Company.sql"),
                "--database", "LocalDB=" + Path.Combine(root, "LicencePortal", "App_Data", "LocalDB.sql")
            })
            { RedirectStandardOutput = true, RedirectStandardError = true };
            m_Process = Process.Start(start);
            ApiHost.WaitForPort(m_Process, Port, "The SQL Server stand-in");
        }

        /// <summary>Settings for one database, as the suite's settings files hold them (password encrypted with the config key).</summary>
        public T Sql<T>(string Database) where T : K2Sql, new()
        {
            return new T { server = Server, database = Database, login = Login, password = K2Crypt.EncryptConfigValue(Password, null, null), timeout = 15 };
        }

        /// <summary>Runs T-SQL statements on a database, for the rows a test makes.</summary>
        public void Run(string Database, string Sql)
        {
            using var conn = this.Sql<K2Sql>(Database).NewSQLConnection();
            conn.Open();
            new Microsoft.Data.SqlClient.SqlCommand(Sql, conn).ExecuteNonQuery();
        }

        /// <summary>The rows a query returns, for the checks a test makes.</summary>
        public List<object[]> Query(string Database, string Sql)
        {
            using var conn = this.Sql<K2Sql>(Database).NewSQLConnection();
            conn.Open();
            using var reader = new Microsoft.Data.SqlClient.SqlCommand(Sql, conn).ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit();
            Microsoft.Data.SqlClient.SqlConnection.ClearAllPools();
            try { Directory.Delete(m_Data, true); } catch (IOException) { }
        }
    }
}
