// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController, Windows only): a service is
// the file services/<name>.service under $WINDOWS_STANDIN_STATE holding its status; pending states complete after half a second.
// A running service answers the custom command 128 (check working) as the suite's services do: event 8 of "<name>_interop"
// in the "Resource Kit services" log.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending = 2, StopPending = 3, Running = 4, ContinuePending = 5, PausePending = 6, Paused = 7 }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController : IDisposable
    {
        private static readonly TimeSpan Transition = TimeSpan.FromMilliseconds(500);

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        private string File => Path.Combine(WindowsHost.StandIn.Folder("services"), ServiceName + ".service");

        public ServiceControllerStatus Status
        {
            get
            {
                if (!System.IO.File.Exists(File)) throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                string[] state = System.IO.File.ReadAllText(File).Trim().Split(' ');
                var status = Enum.Parse<ServiceControllerStatus>(state[0]);
                if (state.Length > 1 && DateTime.UtcNow - new DateTime(long.Parse(state[1], CultureInfo.InvariantCulture), DateTimeKind.Utc) >= Transition)
                {
                    status = status switch
                    {
                        ServiceControllerStatus.StartPending or ServiceControllerStatus.ContinuePending => ServiceControllerStatus.Running,
                        ServiceControllerStatus.StopPending => ServiceControllerStatus.Stopped,
                        _ => ServiceControllerStatus.Paused
                    };
                    System.IO.File.WriteAllText(File, status.ToString());
                }
                return status;
            }
        }

        private void Change(ServiceControllerStatus pending, string action, params ServiceControllerStatus[] from)
        {
            if (Array.IndexOf(from, Status) < 0) throw new InvalidOperationException("Cannot " + action + " service " + ServiceName + " on computer '.'.");
            System.IO.File.WriteAllText(File, pending + " " + DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
        }

        public void Start() => Change(ServiceControllerStatus.StartPending, "start", ServiceControllerStatus.Stopped);
        public void Stop() => Change(ServiceControllerStatus.StopPending, "stop", ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
        public void Pause() => Change(ServiceControllerStatus.PausePending, "pause", ServiceControllerStatus.Running);
        public void Continue() => Change(ServiceControllerStatus.ContinuePending, "continue", ServiceControllerStatus.Paused);

        public void ExecuteCommand(int command)
        {
            if (Status != ServiceControllerStatus.Running) throw new InvalidOperationException("Cannot control " + ServiceName + " service on computer '.'.");
            if (command == 128)
                EventLog.Append("Resource Kit services", ServiceName + "_interop", 8, EventLogEntryType.Information, ServiceName + " is working.");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            for (DateTime until = DateTime.UtcNow + timeout; Status != desiredStatus; Thread.Sleep(100))
            {
                if (DateTime.UtcNow > until) throw new TimeoutException("Time out has expired and the operation has not been completed.");
            }
        }

        public void Dispose()
        {
        }
    }
}
