using System.Diagnostics;

namespace Tests
{
    /// <summary>Debian's aiosmtpd on a free loopback port, keeping each mail it receives in a Maildir.</summary>
    public sealed class SmtpSink : IDisposable
    {
        public readonly int Port = ApiHost.FreePort();
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "smtpsink-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_Process;

        public SmtpSink()
        {
            m_Process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                new[] { "-m", "aiosmtpd", "-n", "-l", "127.0.0.1:" + Port, "-c", "aiosmtpd.handlers.Mailbox", m_Dir })
            { RedirectStandardOutput = true, RedirectStandardError = true });
            ApiHost.WaitForPort(m_Process, Port, "aiosmtpd");
        }

        /// <summary>The mails received so far, oldest first.</summary>
        public List<MimeKit.MimeMessage> Mails()
        {
            string received = Path.Combine(m_Dir, "new");
            return Directory.Exists(received)
                ? Directory.GetFiles(received).OrderBy(File.GetLastWriteTimeUtc).Select(f => MimeKit.MimeMessage.Load(f)).ToList()
                : new List<MimeKit.MimeMessage>();
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit();
            try { Directory.Delete(m_Dir, true); } catch (IOException) { }
        }
    }
}
