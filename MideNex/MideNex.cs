/*
 * Runs timed Windows-service actions and a scheduled check of another service, and holds the
 * logging helpers and the configuration classes they read. K2ServiceAction wraps a K2Timer with
 * separate first and repeat intervals. K2CheckServiceAction adds a tick handler that works only
 * when the K2CheckWinService schedule has days: it asks the K2WebService's checkservice API about
 * the other service on a background task, and emails the configured recipients when that service
 * is not reported working. The schedule narrows from K2CheckWinService to K2CheckServiceDay to
 * K2CheckServiceTime windows, and the configuration classes share one Merge pattern: set values
 * overwrite, unset ones keep the current value, and lists merge by position. K2ServiceLog sends
 * each message to an ILogger when one is given, otherwise to the Windows event log, and throws
 * when it has neither.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Timers;
using System.ServiceProcess;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Collections;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Threading;
using AegisImplicitMail;

namespace MideNex
{
    /// <summary>
    /// Base for a timed action: holds a K2Timer, the two intervals it switches between, and an
    /// OnTick flag callers can read while a tick is handled.
    /// </summary>
    public class K2ServiceAction
    {
        /// <summary>
        /// Protected so a subclass can attach its own Elapsed handler, as K2CheckServiceAction
        /// does.
        /// </summary>
        protected K2Timer m_Timer;
        /// <summary>
        /// Set by Stop(true) only when the timer was running, and cleared again by Start.
        /// </summary>
        private bool m_OnTick;
        private double m_Interval;
        /// <summary>
        /// Used only by Start(true); equals m_Interval when no first interval is given.
        /// </summary>
        private double m_FirstInterval;

        public bool OnTick
        {
            get { return m_OnTick; }
            set { m_OnTick = value; }
        }
        public DateTime NextRun
        {
            // DateTime.MinValue when there is no timer.
            get { return m_Timer != null ? m_Timer.NextRun : DateTime.MinValue; }
        }

        /// <summary>
        /// A null Action leaves the timer with no handler, so a subclass can add its own. With
        /// Interval 60000 and no FirstInterval, both the first and the later runs use 60000.
        /// </summary>
        public K2ServiceAction(ElapsedEventHandler Action, double Interval, double? FirstInterval = null)
        {
            m_Timer = new K2Timer();
            if (m_Timer != null && Action != null) m_Timer.Elapsed += Action;

            m_Interval = Interval;
            m_FirstInterval = FirstInterval.HasValue ? FirstInterval.Value : Interval;
        }
        /// <summary>
        /// Stops before setting Interval so the new period counts from this call. bFirst picks the
        /// first interval for the opening run and the regular one afterwards. OnTick is cleared in
        /// every case.
        /// </summary>
        public void Start(bool bFirst)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Interval = bFirst ? m_FirstInterval : m_Interval;
                m_Timer.Start();
            }

            m_OnTick = false;
        }
        /// <summary>
        /// Returns whether the timer was running before this call, so a caller can tell a real stop
        /// from a no-op. OnTick is raised only for a running timer.
        /// </summary>
        public bool Stop(bool bSetOnTick)
        {
            bool bEnabled = false;

            if (m_Timer != null)
            {
                bEnabled = m_Timer.Enabled;
                if (bEnabled && bSetOnTick) m_OnTick = true;
                m_Timer.Stop();
            }

            return bEnabled;
        }
    }
    /// <summary>
    /// Periodically asks the web service whether another service works and mails recipients when it
    /// does not; the timer is restarted only while the service named m_ServiceName is running.
    /// </summary>
    public class K2CheckServiceAction : K2ServiceAction
    {
        public const int CheckWorking_CustomCommand = 128;

        private K2WebService m_K2Server = null;
        private string m_ServiceName = string.Empty;
        private string m_ServiceToCheck = string.Empty;
        private K2CheckWinService m_Checks = null;
        private K2eMail m_eMail = null;
        private K2ServiceLog m_ServiceLog = null;
        private ILogger m_Logger = null;
        private bool m_Verbose = false;

        /// <summary>
        /// Passes a null action to the base so that Timer_Tick is the timer's only handler.
        /// Interval sets both the first and the repeat runs, since no first interval is passed.
        /// </summary>
        public K2CheckServiceAction(K2WebService K2Server, string ServiceName, string ServiceToCheck, K2CheckWinService Checks, K2eMail eMail, double Interval, K2ServiceLog ServiceLog, ILogger Logger, bool Verbose)
            : base(null, Interval, null)
        {
            if (m_Timer != null) m_Timer.Elapsed += Timer_Tick;

            m_K2Server = K2Server;
            m_ServiceName = ServiceName;
            m_ServiceToCheck = ServiceToCheck;
            m_Checks = Checks;
            m_eMail = eMail;
            m_ServiceLog = ServiceLog;
            m_Logger = Logger;
            m_Verbose = Verbose;
        }

        /// <summary>
        /// Stops the timer first, with OnTick raised, so no further tick fires while this one runs;
        /// the check itself is queued on a background task. The timer starts again only when a
        /// check was queued and the service named m_ServiceName is Running. With no days
        /// configured, or with that service not running, the timer stays stopped.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            Stop(true);

            if (m_Verbose)
                K2ServiceLog.LogInformation(m_ServiceLog, m_Logger, nameof(K2CheckServiceAction), nameof(Timer_Tick), K2Translate.checkServicesTick());

            if (CheckOtherServices())
            {
                using ServiceController Service = new ServiceController(m_ServiceName);
                if (Service != null && Service.Status == ServiceControllerStatus.Running)
                    Start(false);
            }

            // Clears the flag also on the paths that leave the timer stopped, since Start is not
            // called there.
            OnTick = false;
        }
        /// <summary>
        /// Returns true once a check is queued, without waiting for the task or observing its
        /// result.
        /// </summary>
        private bool CheckOtherServices()
        {
            if (m_Checks != null && m_Checks.HasDays())
            {
                Task.Factory.StartNew(() => CheckService(m_K2Server, m_ServiceName, m_ServiceToCheck, m_Checks, m_eMail, m_ServiceLog, m_Logger));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes every value as a parameter and touches no instance field. Any failure to get a
        /// positive answer leaves bWorking false and sends the mail: no server, a failed token
        /// refresh, an error status, an exception, or a body other than a boolean true.
        /// </summary>
        private static void CheckService(K2WebService K2Server, string ServiceName, string ServiceToCheck, K2CheckWinService Checks, K2eMail eMail, K2ServiceLog ServiceLog, ILogger Logger)
        {
            DateTime dt = DateTime.Now;
            // Truncates to the whole minute, so 14:37:42.815 becomes 14:37:00.000; schedule
            // windows are compared minute by minute, and the mail reports that minute.
            dt = dt.AddMilliseconds(-dt.Millisecond).AddSeconds(-dt.Second);

            if (Checks.ToBeChecked(dt))
            {
                bool bWorking = false;
                string Key;
                // Key comes from the token refresh and encrypts the service name for the request.
                if (K2Server != null && K2Token.Refresh(K2Server, out Key, ServiceLog, Logger))
                {
                    using HttpClient cln = new HttpClient();

                    cln.BaseAddress = K2Server.Url();
                    // Uses the configured timeout, or 5 minutes, plus one more minute:
                    // timeoutminutes 10 gives 11 minutes.
                    cln.Timeout = K2Server.Timeout(5).Add(TimeSpan.FromMinutes(1));

                    cln.DefaultRequestHeaders.Accept.Clear();
                    cln.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    try
                    {
                        // The body is the encrypted name wrapped in double quotes, which makes it
                        // a JSON string literal.
                        var resp = cln.PostAsync("api/LocalConfig/checkservice", new StringContent("\"" + K2Crypt.EncryptString(ServiceToCheck, Key, ServiceLog, Logger) + "\"", Encoding.UTF8, "application/json"));
                        // Blocks this background thread until the response arrives; a failure or
                        // timeout surfaces as an exception caught below.
                        resp.ConfigureAwait(false); resp.Wait();
                        if (resp.Result.IsSuccessStatusCode)
                        {
                            var res = resp.Result.Content.ReadAsStringAsync();
                            res.ConfigureAwait(false); res.Wait();
                            // Boolean.TryParse accepts true or false in any letter case, with
                            // surrounding whitespace. Anything else, including a quoted "true",
                            // leaves bWorking false.
                            if (!string.IsNullOrWhiteSpace(res.Result))
                                Boolean.TryParse(res.Result, out bWorking);
                        }
                        else
                        {
                            // Logs the status and the full endpoint address. bWorking stays false,
                            // so the mail is still sent.
                            K2ServiceLog.LogAPINotCompleted(ServiceLog, Logger, "K2CheckServiceAction", "CheckService", resp.Result, cln.BaseAddress.ToString() + "api/LocalConfig/checkservice");
                        }
                    }
                    catch (Exception ex)
                    {
                        K2ServiceLog.LogException(ServiceLog, Logger, "K2CheckServiceAction", "CheckService", ex);
                    }
                }
                // Also reached when the check could not be made at all, so the mail goes out for
                // an unreachable server as well as for a service reported not working.
                if (!bWorking && eMail != null)
                {
                    StringBuilder subj = new StringBuilder(200);
                    subj.Append(K2Translate.msSERVICENOTWORKING(ServiceToCheck));
                    StringBuilder body = new StringBuilder(200);
                    body.Append(K2Translate.moSERVICENOTWORKING(ServiceToCheck, dt, ServiceName));

                    // The three nulls come before the to, cc and bcc lists from the schedule
                    // settings, and the send is waited on this thread.
                    Task<string> email = eMail.Send(null, null, null, Checks.to, Checks.cc, Checks.bcc, subj.ToString(), body.ToString(), ServiceLog, Logger);
                    email.ConfigureAwait(false); email.Wait();
                    // A non-empty result from Send is written as information.
                    if (!string.IsNullOrWhiteSpace(email.Result))
                        K2ServiceLog.LogInformation(ServiceLog, Logger, "K2CheckServiceAction", "CheckService", email.Result);
                }
            }
        }
    }
    /// <summary>
    /// Writes messages either to an ILogger or to a named Windows event log source; the static
    /// helpers pick the sink on each call.
    /// </summary>
    public class K2ServiceLog
    {
        private readonly string m_Log = string.Empty;
        private readonly string m_Source = string.Empty;

        /// <summary>
        /// Registers the source at construction when it is missing, so later writes can use it.
        /// </summary>
        public K2ServiceLog(string Log, string Source)
        {
            m_Log = Log;
            m_Source = Source;

            CreateSource(m_Log, m_Source);
        }
        /// <summary>
        /// Creates the source only when no source of that name exists; an existing one is left as
        /// it is.
        /// </summary>
        public static void CreateSource(string Log, string Source)
        {
            if (!EventLog.SourceExists(Source))
            {
                EventLog.CreateEventSource(Source, Log);
            }
        }

        /// <summary>
        /// Formats and writes one entry of the given type and returns true on success. The
        /// timestamp is appended as the last format argument and referenced by index: Message
        /// "Copied {0}" with args ["a.txt"] becomes args ["a.txt", time] and the format "Copied {0}
        /// - Cls.Fn - {1}". A formatting or write error goes to LogException with no sinks, which
        /// throws that exception out of Log.
        /// </summary>
        private bool Log(string ClassName, string FunctionName, string Message, EventLogEntryType Type, params object[] args)
        {
            using EventLog MyLog = new EventLog();
            MyLog.Source = m_Source;
            MyLog.Log = m_Log;

            if (MyLog != null)
            {
                // a message without arguments is plain text
                if (args.Length == 0)
                    Message = Message.Replace("{", "{{").Replace("}", "}}");
                // Array.Resize puts a new, longer array into the local args; the caller's array is
                // left unchanged.
                Array.Resize(ref args, args.Length + 1);
                args[args.Length - 1] = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);

                StringBuilder sb = new StringBuilder(200);
                try
                {
                    // A blank ClassName leaves only FunctionName between the dashes.
                    sb.AppendFormat(Message + " - " + (!string.IsNullOrWhiteSpace(ClassName) ? ClassName + "." : "") + FunctionName + " - {" + (args.Length - 1).ToString(NumberFormatInfo.InvariantInfo) + "}", args);
                    MyLog.WriteEntry(sb.ToString(), Type);
                    return true;
                }
                catch (Exception ex)
                {
                    // not through this log again: a log that keeps failing would call itself back endlessly
                    LogException(null, null, GetType().Name, nameof(Log), ex);
                }
            }
            return false;
        }

        /// <summary>
        /// The message names the namespace only when one is given. A null response is reported with
        /// the translated unknown text in place of a status code.
        /// </summary>
        public static void LogAPINotCompleted(K2ServiceLog ServiceLog, ILogger Logger, string ClassName, string FunctionName, HttpResponseMessage response, string APIName, string Namespace = null)
        {
            if (!string.IsNullOrWhiteSpace(Namespace))
                LogError(ServiceLog, Logger, ClassName, FunctionName, K2Translate.apiNSFailed(APIName, Namespace, response != null ? response.StatusCode.ToString() : K2Translate.unknown(true)));
            else
                LogError(ServiceLog, Logger, ClassName, FunctionName, K2Translate.apiFailed(APIName, response != null ? response.StatusCode.ToString() : K2Translate.unknown(true)));
        }
        /// <summary>
        /// Logs nothing when the task was neither cancelled nor faulted, so a task that completed
        /// normally passes silently.
        /// </summary>
        public static void LogTaskNotCompleted(K2ServiceLog ServiceLog, ILogger Logger, string ClassName, string FunctionName, Task aTask, string TaskName)
        {
            if (aTask.IsCanceled)
                LogError(ServiceLog, Logger, ClassName, FunctionName, K2Translate.taskCancelled(TaskName));
            else if (aTask.IsFaulted)
            {
                // A faulted task's Exception is an AggregateException and is logged whole,
                // together with its inner exceptions.
                if (aTask.Exception != null)
                    LogException(ServiceLog, Logger, ClassName, FunctionName, aTask.Exception);
                else
                    LogError(ServiceLog, Logger, ClassName, FunctionName, K2Translate.taskFailed(TaskName));
            }
        }
        /// <summary>
        /// Prefers the ILogger, then the event log, and throws the given exception itself when
        /// neither is present. It returns true every time it returns.
        /// </summary>
        public static bool LogException(K2ServiceLog ServiceLog, ILogger Logger, string ClassName, string FunctionName, Exception Exception)
        {
            // Braces in the exception text become double parentheses so they are not read as
            // message-template placeholders; {DT} takes the timestamp.
            if (Logger != null)
                Logger.LogCritical(Exception, Exception.Message.Replace("{", "((").Replace("}", "))") + " - " + (!string.IsNullOrWhiteSpace(ClassName) ? ClassName + "." : "") + FunctionName + " - {DT}", DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo));
            else if (ServiceLog != null)
            {
                // A null exception ends the recursion through InnerException below.
                if (Exception != null)
                {
                    StringBuilder sb = new StringBuilder(1000);
                    // ToString already holds the type, message and stack; the labelled lines
                    // repeat them, and the Data entries are added in between.
                    sb.AppendLine(Exception.ToString());
                    if (!string.IsNullOrWhiteSpace(Exception.Source))
                        sb.AppendLine("Source: " + Exception.Source);
                    if (!string.IsNullOrWhiteSpace(Exception.Message))
                        sb.AppendLine("Message: " + Exception.Message);
                    AddExceptionData(ref sb, Exception.Data);
                    if (!string.IsNullOrWhiteSpace(Exception.StackTrace))
                        sb.AppendLine("Stack: " + Exception.StackTrace);
                    LogError(ServiceLog, Logger, ClassName, FunctionName, sb.ToString());
                    // Each inner exception becomes its own error entry, outermost first, until
                    // InnerException is null.
                    LogException(ServiceLog, Logger, ClassName, FunctionName, Exception.InnerException);
                }
            }
            else
                throw Exception;
            return true;
        }
        /// <summary>
        /// Null Data adds nothing, while an empty dictionary still writes the Begin and End lines.
        /// A null value leaves the text after its colon empty.
        /// </summary>
        private static void AddExceptionData(ref StringBuilder sb, IDictionary Data)
        {
            if (Data != null)
            {
                sb.AppendLine("Data Begin");
                foreach (DictionaryEntry entry in Data)
                    sb.AppendLine(entry.Key.ToString() + ": " + entry.Value?.ToString());
                sb.AppendLine("Data End");
            }
        }

        /// <summary>
        /// Routes like the other levels, except that without an ILogger the message goes to the
        /// event log as Information, since EventLogEntryType has no debug value.
        /// </summary>
        public static void LogDebug(K2ServiceLog ServiceLog, ILogger Logger, string ClassName, string FunctionName, string Message, params object[] args)
        {
            if (Logger != null)
            {
                // The timestamp goes last so it fills {DT}, which follows every placeholder of
                // Message. The ILogger matches placeholders to args by position, so Message must
                // use as many placeholders as args held before the timestamp.
                Array.Resize(ref args, args.Length + 1);
                args[args.Length - 1] = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);

                Logger.LogDebug(Message + " - " + (!string.IsNullOrWhiteSpace(ClassName) ? ClassName + "." : "") + FunctionName + " - {DT}", args);
            }
            else if (ServiceLog != null)
            {
                LogInformation(ServiceLog, Logger, ClassName, FunctionName, Message, args);
            }
            else
            {
                // With no sink at all, the message is thrown as a plain Exception.
                throw new Exception(Message);
            }
        }
        /// <summary>
        /// Throws with the message when neither an ILogger nor a K2ServiceLog is given.
        /// </summary>
        public static void LogError(K2ServiceLog ServiceLog, ILogger Logger, string ClassName, string FunctionName, string Message, params object[] args)
        {
            if (Logger != null)
            {
                Array.Resize(ref args, args.Length + 1);
                args[args.Length - 1] = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);

                Logger.LogError(Message + " - " + (!string.IsNullOrWhiteSpace(ClassName) ? ClassName + "." : "") + FunctionName + " - {DT}", args);
            }
            else if (ServiceLog != null && ServiceLog.Log(ClassName, FunctionName, Message, EventLogEntryType.Error, args))
            {
                // OK Logged!
            }
            else
            {
                throw new Exception(Message);
            }
        }
        /// <summary>
        /// Same routing as LogError, writing a Warning entry.
        /// </summary>
        public static void LogWarning(K2ServiceLog ServiceLog, ILogger Logger, string ClassName, string FunctionName, string Message, params object[] args)
        {
            if (Logger != null)
            {
                Array.Resize(ref args, args.Length + 1);
                args[args.Length - 1] = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);

                Logger.LogWarning(Message + " - " + (!string.IsNullOrWhiteSpace(ClassName) ? ClassName + "." : "") + FunctionName + " - {DT}", args);
            }
            else if (ServiceLog != null && ServiceLog.Log(ClassName, FunctionName, Message, EventLogEntryType.Warning, args))
            {
                // OK Logged!
            }
            else
            {
                throw new Exception(Message);
            }
        }
        /// <summary>
        /// Same routing as LogError, writing an Information entry; LogDebug also lands here when
        /// only the event log is available.
        /// </summary>
        public static void LogInformation(K2ServiceLog ServiceLog, ILogger Logger, string ClassName, string FunctionName, string Message, params object[] args)
        {
            if (Logger != null)
            {
                Array.Resize(ref args, args.Length + 1);
                args[args.Length - 1] = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);

                Logger.LogInformation(Message + " - " + (!string.IsNullOrWhiteSpace(ClassName) ? ClassName + "." : "") + FunctionName + " - {DT}", args);
            }
            else if (ServiceLog != null && ServiceLog.Log(ClassName, FunctionName, Message, EventLogEntryType.Information, args))
            {
                // OK Logged!
            }
            else
            {
                throw new Exception(Message);
            }
        }
    }

    /// <summary>
    /// Login pair that merges from another instance and is encrypted or decrypted in place.
    /// </summary>
    public class K2Login
    {
        public string login { get; set; }
        public string password { get; set; }

        public K2Login() { }
        public K2Login(K2Login refLogin)
        {
            Merge(refLogin);
        }
        /// <summary>
        /// Copies only non-empty values, so a partial override keeps the rest; a null argument
        /// changes nothing.
        /// </summary>
        public void Merge(K2Login envLogin)
        {
            if (envLogin != null)
            {
                if (!string.IsNullOrEmpty(envLogin.login)) this.login = envLogin.login;
                if (!string.IsNullOrEmpty(envLogin.password)) this.password = envLogin.password;
            }
        }

        /// <summary>
        /// Changes l itself, and l must not be null. Empty or whitespace-only fields stay as they
        /// are, although Merge would copy a whitespace-only value.
        /// </summary>
        public static void Encrypt(K2Login l, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(l.login))
                l.login = K2Crypt.EncryptString(l.login, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(l.password))
                l.password = K2Crypt.EncryptString(l.password, Key, ServiceLog, Logger);
        }
        /// <summary>
        /// Mirror of Encrypt, skipping the same blank fields.
        /// </summary>
        public static void Decrypt(K2Login l, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(l.login))
                l.login = K2Crypt.DecryptString(l.login, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(l.password))
                l.password = K2Crypt.DecryptString(l.password, Key, ServiceLog, Logger);
        }
    }

    /// <summary>
    /// The settings are nullable so Merge can tell an unset value from zero.
    /// </summary>
    public class K2WinService
    {
        public int? serviceseconds { get; set; }
        public int? firstserviceseconds { get; set; }
        public int? checkminutes { get; set; }

        public K2WinService() { }
        public K2WinService(K2WinService refWinService)
        {
            Merge(refWinService);
        }
        /// <summary>
        /// Overwrites only the values the other instance has set; zero counts as set.
        /// </summary>
        public void Merge(K2WinService envWinService)
        {
            if (envWinService != null)
            {
                if (envWinService.serviceseconds.HasValue) this.serviceseconds = envWinService.serviceseconds.Value;
                if (envWinService.firstserviceseconds.HasValue) this.firstserviceseconds = envWinService.firstserviceseconds.Value;
                if (envWinService.checkminutes.HasValue) this.checkminutes = envWinService.checkminutes.Value;
            }
        }
    }
    /// <summary>
    /// Mail recipients and a per-weekday schedule for the service check.
    /// </summary>
    public class K2CheckWinService
    {
        public IEnumerable<K2eMailAddress> to { get; set; }
        public IEnumerable<K2eMailAddress> cc { get; set; }
        public IEnumerable<K2eMailAddress> bcc { get; set; }

        public K2CheckServiceDay anyday { get; set; }
        public K2CheckServiceDay monday { get; set; }
        public K2CheckServiceDay tuesday { get; set; }
        public K2CheckServiceDay wednesday { get; set; }
        public K2CheckServiceDay thursday { get; set; }
        public K2CheckServiceDay friday { get; set; }
        public K2CheckServiceDay saturday { get; set; }
        public K2CheckServiceDay sunday { get; set; }

        /// <summary>
        /// True when any day entry exists; without one, Timer_Tick queues no check and leaves the
        /// timer stopped.
        /// </summary>
        public bool HasDays()
        {
            return anyday != null || monday != null || tuesday != null || wednesday != null || thursday != null || friday != null || saturday != null || sunday != null;
        }
        /// <summary>
        /// When anyday is present, it decides alone and the weekday entries are ignored. Otherwise
        /// the entry for the date's weekday decides, and a weekday with no entry is not checked.
        /// For example, Tuesday 14:37 with only tuesday set to 09:00-12:00 gives false.
        /// </summary>
        public bool ToBeChecked(DateTime AtDate)
        {
            // Drops the date and the milliseconds; CheckService has already set the seconds to
            // zero.
            TimeSpan AtTime = new TimeSpan(AtDate.Hour, AtDate.Minute, AtDate.Second);
            if (anyday != null)
                return anyday.ToBeChecked(AtTime);

            switch (AtDate.DayOfWeek)
            {
                case DayOfWeek.Monday: if (monday != null) return monday.ToBeChecked(AtTime); else break;
                case DayOfWeek.Tuesday: if (tuesday != null) return tuesday.ToBeChecked(AtTime); else break;
                case DayOfWeek.Wednesday: if (wednesday != null) return wednesday.ToBeChecked(AtTime); else break;
                case DayOfWeek.Thursday: if (thursday != null) return thursday.ToBeChecked(AtTime); else break;
                case DayOfWeek.Friday: if (friday != null) return friday.ToBeChecked(AtTime); else break;
                case DayOfWeek.Saturday: if (saturday != null) return saturday.ToBeChecked(AtTime); else break;
                case DayOfWeek.Sunday: if (sunday != null) return sunday.ToBeChecked(AtTime); else break;
            }

            return false;
        }

        public K2CheckWinService() { }
        public K2CheckWinService(K2CheckWinService refCheck)
        {
            Merge(refCheck);
        }
        /// <summary>
        /// Lists merge by position: element i of the override merges into element i here, extra
        /// override elements are appended as copies, and extra elements here stay. A target list of
        /// two addresses merged with three gives three, with the first two updated.
        /// </summary>
        public void Merge(K2CheckWinService envCheck)
        {
            if (envCheck != null)
            {
                if (envCheck.to != null)
                {
                    // Append returns a new sequence, so each result is assigned back.
                    if (to == null) to = Enumerable.Empty<K2eMailAddress>();

                    for (int i = 0; i < envCheck.to.Count(); i++)
                    {
                        if (i < to.Count()) to.ElementAt(i).Merge(envCheck.to.ElementAt(i));
                        else to = to.Append(new K2eMailAddress(envCheck.to.ElementAt(i)));
                    }
                }
                if (envCheck.cc != null)
                {
                    if (cc == null) cc = Enumerable.Empty<K2eMailAddress>();

                    for (int i = 0; i < envCheck.cc.Count(); i++)
                    {
                        if (i < cc.Count()) cc.ElementAt(i).Merge(envCheck.cc.ElementAt(i));
                        else cc = cc.Append(new K2eMailAddress(envCheck.cc.ElementAt(i)));
                    }
                }
                if (envCheck.bcc != null)
                {
                    if (bcc == null) bcc = Enumerable.Empty<K2eMailAddress>();

                    for (int i = 0; i < envCheck.bcc.Count(); i++)
                    {
                        if (i < bcc.Count()) bcc.ElementAt(i).Merge(envCheck.bcc.ElementAt(i));
                        else bcc = bcc.Append(new K2eMailAddress(envCheck.bcc.ElementAt(i)));
                    }
                }

                // A day missing here gets a copy of the override's day; a day already present
                // merges with it.
                if (envCheck.anyday != null)
                {
                    if (anyday == null) anyday = new K2CheckServiceDay(envCheck.anyday);
                    else anyday.Merge(envCheck.anyday);
                }
                if (envCheck.monday != null)
                {
                    if (monday == null) monday = new K2CheckServiceDay(envCheck.monday);
                    else monday.Merge(envCheck.monday);
                }
                if (envCheck.tuesday != null)
                {
                    if (tuesday == null) tuesday = new K2CheckServiceDay(envCheck.tuesday);
                    else tuesday.Merge(envCheck.tuesday);
                }
                if (envCheck.wednesday != null)
                {
                    if (wednesday == null) wednesday = new K2CheckServiceDay(envCheck.wednesday);
                    else wednesday.Merge(envCheck.wednesday);
                }
                if (envCheck.thursday != null)
                {
                    if (thursday == null) thursday = new K2CheckServiceDay(envCheck.thursday);
                    else thursday.Merge(envCheck.thursday);
                }
                if (envCheck.friday != null)
                {
                    if (friday == null) friday = new K2CheckServiceDay(envCheck.friday);
                    else friday.Merge(envCheck.friday);
                }
                if (envCheck.saturday != null)
                {
                    if (saturday == null) saturday = new K2CheckServiceDay(envCheck.saturday);
                    else saturday.Merge(envCheck.saturday);
                }
                if (envCheck.sunday != null)
                {
                    if (sunday == null) sunday = new K2CheckServiceDay(envCheck.sunday);
                    else sunday.Merge(envCheck.sunday);
                }
            }
        }
    }
    /// <summary>
    /// One day's list of time windows.
    /// </summary>
    public class K2CheckServiceDay
    {
        public IEnumerable<K2CheckServiceTime> times { get; set; }

        /// <summary>
        /// Null times means the whole day is checked. An empty list means none of it is, since no
        /// window can match.
        /// </summary>
        public bool ToBeChecked(TimeSpan AtTime)
        {
            if (times != null)
            {
                foreach (K2CheckServiceTime time in times)
                {
                    if (time.ToBeChecked(AtTime))
                        return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        public K2CheckServiceDay() { }
        public K2CheckServiceDay(K2CheckServiceDay refDay)
        {
            Merge(refDay);
        }
        /// <summary>
        /// Does nothing unless the override has times; windows then merge by position, like the
        /// recipient lists.
        /// </summary>
        public void Merge(K2CheckServiceDay envDay)
        {
            if (envDay != null && envDay.times != null)
            {
                if (times == null) times = Enumerable.Empty<K2CheckServiceTime>();

                for (int i = 0; i < envDay.times.Count(); i++)
                {
                    if (i < times.Count()) times.ElementAt(i).Merge(envDay.times.ElementAt(i));
                    else times = times.Append(new K2CheckServiceTime(envDay.times.ElementAt(i)));
                }
            }
        }
    }
    /// <summary>
    /// Time window whose missing bound is open on that side.
    /// </summary>
    public class K2CheckServiceTime
    {
        public TimeSpan? from { get; set; }
        public TimeSpan? to { get; set; }

        /// <summary>
        /// Both ends are inclusive: with 08:00 to 18:00, 18:00 matches and 18:01 does not. A window
        /// with from after to, such as 22:00 to 06:00, matches no time, because it does not wrap
        /// past midnight.
        /// </summary>
        public bool ToBeChecked(TimeSpan AtTime)
        {
            return  (!from.HasValue || from.Value <= AtTime) &&
                    (!to.HasValue || to.Value >= AtTime);
        }

        public K2CheckServiceTime() { }
        public K2CheckServiceTime(K2CheckServiceTime refTime)
        {
            Merge(refTime);
        }
        /// <summary>
        /// Sets only the bounds the override has, so merging never clears a bound back to null.
        /// </summary>
        public void Merge(K2CheckServiceTime envTime)
        {
            if (envTime != null)
            {
                if (envTime.from.HasValue) this.from = envTime.from.Value;
                if (envTime.to.HasValue) this.to = envTime.to.Value;
            }
        }
    }

    /// <summary>
    /// Connection settings for the web API, plus its users; Encrypt and Decrypt change the string
    /// fields in place.
    /// </summary>
    public class K2WebService
    {
        public string subscription { get; set; }
        public string baseurl { get; set; }

        public int? timeoutminutes { get; set; }
        public bool? singlelogin { get; set; }
        public bool? keeptb { get; set; }
        public bool? nomwconsole { get; set; }

        /// <summary>
        /// Returns null when baseurl is empty. A "[name]" token is replaced only when both PortName
        /// and Port are given: PortName "api" with Port 8080 turns "[api]" into "8080". new Uri
        /// throws on text it cannot parse.
        /// </summary>
        public Uri Url(string PortName = null, int? Port = null)
        {
            if (!string.IsNullOrEmpty(this.baseurl))
            {
                string url = this.baseurl;
                if (PortName != null && Port != null)
                    url = url.Replace("[" + PortName + "]", Port.Value.ToString(NumberFormatInfo.InvariantInfo));
                return new Uri(url);
            }

            return null;
        }
        /// <summary>
        /// DefaultMinutes applies only when timeoutminutes is unset: unset with 5 gives 5 minutes,
        /// and 10 gives 10.
        /// </summary>
        public TimeSpan Timeout(int DefaultMinutes)
        {
            return TimeSpan.FromMinutes(timeoutminutes != null ? timeoutminutes.Value : DefaultMinutes);
        }

        public IEnumerable<K2Login> users { get; set; }

        /// <summary>
        /// Matches without regard to letter case and returns the first match, or null when users is
        /// null or holds no match.
        /// </summary>
        public K2Login Get(string login)
        {
            if (users != null)
            {
                foreach (K2Login l in users)
                {
                    if (String.Compare(l.login, login, true) == 0)
                    {
                        return l;
                    }
                }
            }

            return null;
        }

        public K2WebService() { }
        public K2WebService(K2WebService refWebService)
        {
            Merge(refWebService);
        }
        /// <summary>
        /// Blank strings and unset values keep the current ones; users merge by position, as in
        /// K2CheckWinService.Merge.
        /// </summary>
        public void Merge(K2WebService envWebService)
        {
            if (envWebService != null)
            {
                if (!string.IsNullOrWhiteSpace(envWebService.subscription)) this.subscription = envWebService.subscription;
                if (!string.IsNullOrWhiteSpace(envWebService.baseurl)) this.baseurl = envWebService.baseurl;
                if (envWebService.timeoutminutes.HasValue) this.timeoutminutes = envWebService.timeoutminutes.Value;
                if (envWebService.singlelogin.HasValue) this.singlelogin = envWebService.singlelogin.Value;
                if (envWebService.keeptb.HasValue) this.keeptb = envWebService.keeptb.Value;
                if (envWebService.nomwconsole.HasValue) this.nomwconsole = envWebService.nomwconsole.Value;
                if (envWebService.users != null)
                {
                    if (users == null) users = Enumerable.Empty<K2Login>();

                    for (int i = 0; i < envWebService.users.Count(); i++)
                    {
                        if (i < users.Count())
                            users.ElementAt(i).Merge(envWebService.users.ElementAt(i));
                        else
                            users = users.Append(new K2Login(envWebService.users.ElementAt(i)));
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts subscription, baseurl and each user in place, skipping blank values; ws must
        /// not be null.
        /// </summary>
        public static void Encrypt(K2WebService ws, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (!string.IsNullOrWhiteSpace(ws.subscription))
                ws.subscription = K2Crypt.EncryptString(ws.subscription, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(ws.baseurl))
                ws.baseurl = K2Crypt.EncryptString(ws.baseurl, Key, ServiceLog, Logger);
            if (ws.users != null)
            {
                foreach (K2Login login in ws.users)
                    K2Login.Encrypt(login, Key, ServiceLog, Logger);
            }
        }
        /// <summary>
        /// Mirror of Encrypt over the same fields.
        /// </summary>
        public static void Decrypt(K2WebService ws, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(ws.subscription))
                ws.subscription = K2Crypt.DecryptString(ws.subscription, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(ws.baseurl))
                ws.baseurl = K2Crypt.DecryptString(ws.baseurl, Key, ServiceLog, Logger);
            if (ws.users != null)
            {
                foreach (K2Login login in ws.users)
                    K2Login.Decrypt(login, Key, ServiceLog, Logger);
            }
        }
    }
}
