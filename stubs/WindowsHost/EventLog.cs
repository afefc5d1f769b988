// Stand-in for the Windows event log (System.Diagnostics.EventLog and System.Diagnostics.Eventing.Reader, Windows only):
// each log is the file eventlog/<log>.events under $WINDOWS_STANDIN_STATE, one entry a line (UTC time, provider, event id,
// level, message); sources are files eventlog/<source>.source naming their log. Queries are read for the provider, event id
// and earliest time conditions that LocalConfig.checkservice gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Diagnostics
{
    public enum EventLogEntryType { Error = 1, Warning = 2, Information = 4 }

    public class EventLog : IDisposable
    {
        public string Source { get; set; }
        public string Log { get; set; }

        private static string SourceFile(string source) => Path.Combine(WindowsHost.StandIn.Folder("eventlog"), source + ".source");
        internal static string LogFile(string log) => Path.Combine(WindowsHost.StandIn.Folder("eventlog"), log + ".events");

        public static bool SourceExists(string source) => File.Exists(SourceFile(source));

        public static void CreateEventSource(string source, string logName) => File.WriteAllText(SourceFile(source), logName);

        public void WriteEntry(string message, EventLogEntryType type)
        {
            string log = string.IsNullOrEmpty(Log) && SourceExists(Source) ? File.ReadAllText(SourceFile(Source)) : Log;
            Append(log, Source, 0, type, message);
        }

        public void Dispose() { }

        internal static void Append(string log, string provider, int eventId, EventLogEntryType type, string message)
        {
            File.AppendAllText(LogFile(log), string.Join("\t", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), provider,
                eventId.ToString(CultureInfo.InvariantCulture), type.ToString(), message.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ")) + Environment.NewLine);
        }
    }
}

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType { LogName = 1, FilePath = 2 }

    public class EventLogQuery
    {
        internal readonly string Path;
        internal readonly string Query;

        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        public bool ReverseDirection { get; set; }
    }

    public class EventRecord : IDisposable
    {
        internal EventRecord() { }

        public void Dispose() { }
    }

    public class EventLogReader : IDisposable
    {
        private readonly Queue<string[]> m_Found;

        public EventLogReader(EventLogQuery eventQuery)
        {
            string file = EventLog.LogFile(eventQuery.Path);
            if (!File.Exists(file)) throw new EventLogNotFoundException("The specified channel could not be found: " + eventQuery.Path);
            string provider = Match(eventQuery.Query, @"Provider/@Name='([^']*)'");
            string id = Match(eventQuery.Query, @"EventID='?(\d+)'?");
            string since = Match(eventQuery.Query, @"@SystemTime>='([^']*)'");
            IEnumerable<string[]> entries = File.ReadAllLines(file).Select(l => l.Split('\t')).Where(e =>
                (provider == null || e[1] == provider) && (id == null || e[2] == id) &&
                (since == null || DateTime.Parse(e[0], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) >= DateTime.Parse(since, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal)));
            m_Found = new Queue<string[]>(eventQuery.ReverseDirection ? entries.Reverse() : entries);
        }

        private static string Match(string query, string pattern)
        {
            var m = Regex.Match(query, pattern);
            return m.Success ? m.Groups[1].Value : null;
        }

        public EventRecord ReadEvent() => m_Found.Count > 0 && m_Found.Dequeue() != null ? new EventRecord() : null;

        public void Dispose() { }
    }

    public class EventLogNotFoundException : Exception
    {
        public EventLogNotFoundException(string message) : base(message) { }
    }
}
