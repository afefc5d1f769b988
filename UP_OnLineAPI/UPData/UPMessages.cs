using System;
using Microsoft.Extensions.Logging;
using MideNex;

namespace UPData
{
    /// <summary>
    /// The status of the requests handler service.
    /// </summary>
    public class UPServiceStatus
    {
        public int code { get; set; }
        public string description { get; set; }

        public static void Encrypt(UPServiceStatus status, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(status.description))
                status.description = K2Crypt.EncryptString(status.description, Key, ServiceLog, Logger);
        }
    }

    /// <summary>
    /// A new request, as the UP.OnLine client posts it.
    /// </summary>
    public class UPNewRequest
    {
        public string company { get; set; }
        public string user { get; set; }
        public string job { get; set; }
        public string description { get; set; }
        public UPFilters Filters { get; set; }
        public UPSettings Settings { get; set; }
        public string parameters { get; set; }

        public static void Decrypt(UPNewRequest request, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            request.company = Clear(request.company, Key, ServiceLog, Logger);
            request.user = Clear(request.user, Key, ServiceLog, Logger);
            request.description = Clear(request.description, Key, ServiceLog, Logger);
            request.job = Clear(request.job, Key, ServiceLog, Logger);
            request.parameters = Clear(request.parameters, Key, ServiceLog, Logger);
            if (request.Filters != null)
            {
                request.Filters.viewlike = Clear(request.Filters.viewlike, Key, ServiceLog, Logger);
                request.Filters.referencelike = Clear(request.Filters.referencelike, Key, ServiceLog, Logger);
                foreach (UPFromTo range in new[] { request.Filters.Category, request.Filters.UniqueID })
                {
                    if (range == null) continue;
                    range.from = Clear(range.from, Key, ServiceLog, Logger);
                    range.to = Clear(range.to, Key, ServiceLog, Logger);
                }
            }
            if (request.Settings != null)
                request.Settings.overwriteslaves = Clear(request.Settings.overwriteslaves, Key, ServiceLog, Logger);
        }

        internal static string Clear(string Value, string Key, K2ServiceLog ServiceLog, ILogger Logger) =>
            string.IsNullOrWhiteSpace(Value) ? Value : K2Crypt.DecryptString(Value, Key, ServiceLog, Logger);
    }

    public class UPFilters
    {
        public string viewlike { get; set; }
        public UPFromTo Category { get; set; }
        public UPFromTo UniqueID { get; set; }
        public string referencelike { get; set; }
    }

    public class UPFromTo
    {
        public string from { get; set; }
        public string to { get; set; }
    }

    public class UPSettings
    {
        public bool? hideexisting { get; set; }
        public bool? skipexisting { get; set; }
        public bool? updateexisting { get; set; }
        public bool? showhidden { get; set; }
        public int? maxrecords { get; set; }
        public bool? continuous { get; set; }
        public string overwriteslaves { get; set; }
    }

    /// <summary>
    /// A request to run again.
    /// </summary>
    public class UPRetryRequest
    {
        public string company { get; set; }
        public DateTime date { get; set; }
        public string guid { get; set; }
        public DateTime runat { get; set; }

        public static void Decrypt(UPRetryRequest request, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            request.company = UPNewRequest.Clear(request.company, Key, ServiceLog, Logger);
            request.guid = UPNewRequest.Clear(request.guid, Key, ServiceLog, Logger);
        }
    }

    /// <summary>
    /// A task step to run as a request.
    /// </summary>
    public class UPRunTask
    {
        public string company { get; set; }
        public string user { get; set; }
        public string task { get; set; }
        public DateTime runat { get; set; }
        public bool? updaterun { get; set; }
        public int? nextstep { get; set; }
        public int? prevstep { get; set; }
        public string stepauxparameters { get; set; }

        public static void Decrypt(UPRunTask run, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            run.company = UPNewRequest.Clear(run.company, Key, ServiceLog, Logger);
            run.user = UPNewRequest.Clear(run.user, Key, ServiceLog, Logger);
            run.task = UPNewRequest.Clear(run.task, Key, ServiceLog, Logger);
            run.stepauxparameters = UPNewRequest.Clear(run.stepauxparameters, Key, ServiceLog, Logger);
        }
    }
}
