using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using MideNex;

namespace UPData
{
    /// <summary>
    /// A row of UP_OnLine_Requests, or the totals of one company's requests.
    /// </summary>
    public class UPRequest
    {
        public string company { get; set; }
        public bool totals { get; set; }
        public int? totalToDo { get; set; }
        public int? countToDo { get; set; }
        public int? totalDone { get; set; }
        public int? countDone { get; set; }
        public int? totalFailed { get; set; }
        public int? countFailed { get; set; }

        public DateTime date { get; set; }
        public string guid { get; set; }
        public string user { get; set; }
        public string description { get; set; }
        public string job { get; set; }
        public DateTime runat { get; set; }
        public bool runonidle { get; set; }
        /// <summary>
        /// True while the requests handler holds a lock on the request.
        /// </summary>
        public bool locked { get; set; }
        /// <summary>
        /// The response, once the request is done.
        /// </summary>
        public UPResponse Response { get; set; }

        public UPRequest(UPCompany Company)
        {
            company = Company.company;
        }

        /// <summary>
        /// A request read with the fields of GetSqlFields.
        /// </summary>
        public UPRequest(SqlDataReader Reader, UPCompany Company, IEnumerable<K2Lock> Locks)
        {
            company = Company.company;
            date = Reader.GetDateTime(0);
            guid = Reader.GetString(1);
            user = Reader.GetString(2);
            description = Reader.GetString(3);
            job = Reader.GetString(4);
            runat = Reader.GetDateTime(5);
            runonidle = Reader.GetString(6) == "1";
            locked = Locks != null && Locks.Any(l => string.Equals(l.key, guid, StringComparison.OrdinalIgnoreCase));
            if (HasResponse(Reader, out _, out _))
            {
                Response = new UPResponse
                {
                    date = Reader.GetDateTime(8),
                    enddate = Reader.GetDateTime(9),
                    records = Reader.GetInt32(10),
                    done = Reader.GetInt32(11),
                    bad = Reader.GetInt32(12),
                    errors = Reader.GetInt32(13),
                    warnings = Reader.GetInt32(14),
                    messages = Reader.GetInt32(15),
                    message = Reader.GetString(16)
                };
            }
        }

        public static string GetSqlFields()
        {
            return "R.[RequestDate],R.[RequestGUID],R.[Login],R.[Description],R.[Job],R.[RunAtDate],R.[RunOnIdleTime],R.[ResponseDone]," +
                   "R.[ResponseDate],R.[ResponseEndDate],R.[ResponseRecordCount],R.[ResponseDoneRecord],R.[ResponseBadRecord]," +
                   "R.[ResponseLogErrors],R.[ResponseLogWarnings],R.[ResponseLogMessages],R.[ResponseMessage] FROM [UP_OnLine_Requests] R ";
        }

        /// <summary>
        /// True when the request read with GetSqlFields is done; it failed when it logged errors or bad records.
        /// </summary>
        public static bool HasResponse(SqlDataReader Reader, out bool Success, out bool Failed)
        {
            bool done = Reader.GetString(7) == "1";
            Failed = done && (Reader.GetInt32(13) > 0 || Reader.GetInt32(12) > 0);
            Success = done && !Failed;
            return done;
        }

        public static void Encrypt(UPRequest request, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(request.company)) request.company = K2Crypt.EncryptString(request.company, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(request.guid)) request.guid = K2Crypt.EncryptString(request.guid, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(request.user)) request.user = K2Crypt.EncryptString(request.user, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(request.description)) request.description = K2Crypt.EncryptString(request.description, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(request.job)) request.job = K2Crypt.EncryptString(request.job, Key, ServiceLog, Logger);
            if (request.Response != null && !string.IsNullOrWhiteSpace(request.Response.message))
                request.Response.message = K2Crypt.EncryptString(request.Response.message, Key, ServiceLog, Logger);
        }
    }

    public class UPResponse
    {
        public DateTime date { get; set; }
        public DateTime enddate { get; set; }
        public int records { get; set; }
        public int done { get; set; }
        public int bad { get; set; }
        public int errors { get; set; }
        public int warnings { get; set; }
        public int messages { get; set; }
        public string message { get; set; }
    }
}
