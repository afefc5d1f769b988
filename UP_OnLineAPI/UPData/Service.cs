using System;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using MideNex;

namespace UPData
{
    /// <summary>
    /// Controls the Windows service that handles the requests.
    /// </summary>
    public static class Service
    {
        public static UPServiceStatus GetStatus(string Name, ILogger Logger)
        {
            using var service = new ServiceController(Name);
            return Status(service, Logger);
        }

        public static UPServiceStatus Start(string Name, TimeSpan Wait, ILogger Logger) => Control(Name, s => s.Start(), ServiceControllerStatus.Running, Wait, Logger);
        public static UPServiceStatus Stop(string Name, TimeSpan Wait, ILogger Logger) => Control(Name, s => s.Stop(), ServiceControllerStatus.Stopped, Wait, Logger);
        public static UPServiceStatus Pause(string Name, TimeSpan Wait, ILogger Logger) => Control(Name, s => s.Pause(), ServiceControllerStatus.Paused, Wait, Logger);
        public static UPServiceStatus Continue(string Name, TimeSpan Wait, ILogger Logger) => Control(Name, s => s.Continue(), ServiceControllerStatus.Running, Wait, Logger);

        /// <summary>
        /// Sends the command, waits for the status it leads to, and answers the status the service is in.
        /// </summary>
        private static UPServiceStatus Control(string Name, Action<ServiceController> Command, ServiceControllerStatus Wanted, TimeSpan Wait, ILogger Logger)
        {
            using var service = new ServiceController(Name);
            try
            {
                Command(service);
                service.WaitForStatus(Wanted, Wait);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ServiceProcess.TimeoutException)
            {
                K2ServiceLog.LogException(null, Logger, nameof(Service), Name, ex);
            }
            return Status(service, Logger);
        }

        private static UPServiceStatus Status(ServiceController Service, ILogger Logger)
        {
            try
            {
                ServiceControllerStatus status = Service.Status;
                return new UPServiceStatus { code = (int)status, description = status.ToString() };
            }
            catch (InvalidOperationException ex)
            {
                K2ServiceLog.LogException(null, Logger, nameof(Service), Service.ServiceName, ex);
                return new UPServiceStatus { code = 0, description = ex.Message };
            }
        }
    }
}
