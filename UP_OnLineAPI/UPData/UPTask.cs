using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using MideNex;

namespace UPData
{
    /// <summary>
    /// A row of UP_Tasks with its steps.
    /// </summary>
    public class UPTask
    {
        public string company { get; set; }
        public string task { get; set; }
        public string user { get; set; }
        public DateTime nextrun { get; set; }
        public DateTime prevrun { get; set; }
        public IEnumerable<UPTaskStep> Steps { get; set; }

        /// <summary>
        /// A task read with the fields of GetSqlFields.
        /// </summary>
        public UPTask(SqlDataReader Reader)
        {
            task = Reader.GetString(0);
            user = Reader.GetString(1);
            nextrun = Reader.GetDateTime(2);
            prevrun = Reader.GetDateTime(3);
        }

        public static string GetSqlFields()
        {
            return "T.[Code],T.[TaskUser],T.[NextRun],T.[PrevRun] FROM [UP_Tasks] T ";
        }

        public static void Encrypt(UPTask task, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(task.company)) task.company = K2Crypt.EncryptString(task.company, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(task.task)) task.task = K2Crypt.EncryptString(task.task, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(task.user)) task.user = K2Crypt.EncryptString(task.user, Key, ServiceLog, Logger);
            if (task.Steps != null)
            {
                foreach (UPTaskStep step in task.Steps)
                {
                    if (!string.IsNullOrWhiteSpace(step.job)) step.job = K2Crypt.EncryptString(step.job, Key, ServiceLog, Logger);
                }
            }
        }
    }

    /// <summary>
    /// A row of UP_TasksSteps: the job a step runs and the steps that follow its failure or success.
    /// </summary>
    public class UPTaskStep
    {
        public int step { get; set; }
        public string job { get; set; }
        public int onfail { get; set; }
        public int onsuccess { get; set; }

        /// <summary>
        /// A step read with the fields of GetSqlFields.
        /// </summary>
        public UPTaskStep(SqlDataReader Reader)
        {
            step = Reader.GetInt32(0);
            job = Reader.GetString(1);
            onfail = Reader.GetInt32(2);
            onsuccess = Reader.GetInt32(3);
        }

        public static string GetSqlFields()
        {
            return "TS.[Step],TS.[Job],TS.[OnFail],TS.[OnSuccess] FROM [UP_TasksSteps] TS ";
        }
    }
}
