/*
 * Exposes two endpoints under api/Tasks that read and queue scheduled tasks in each company's SQL
 * database. GET gathers tasks, each with its ordered steps, across every company GetCompanies
 * returns, and encrypts each task with a key from HasValid. POST decrypts a run request, inserts
 * one row into UP_OnLine_Requests built from a task step and its job, and can then move the task's
 * PrevRun and NextRun. Each action does nothing unless settings exist and HasValid returns a
 * non-blank key. Exceptions raised inside the query blocks are logged and end in an empty list or
 * false.
 */
using MideNex;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using UPData;
using System;

namespace UP_OnLineAPI.Controllers;

[Route("api/[controller]")]
[ApiController]
public class Tasks : UPControllerBase
{
    /// <summary>
    /// Passes the logger and settings to the base class, whose m_Settings and m_Logger fields both
    /// actions read.
    /// </summary>
    public Tasks(Microsoft.Extensions.Logging.ILogger<ControllerBase> Logger, IOptions<UPSettingsAPI> Settings) : base(Logger, Settings) { }

    [HttpGet("get")]
    public IEnumerable<UPTask> GetTasks(string Company, string User)
    {
        // Starts as an empty array, so missing settings, a blank key or no companies return an
        // empty list rather than null.
        IEnumerable<UPTask> IEResult = new UPTask[0] { };

        if (m_Settings != null && m_Settings.requests != null && m_Settings.requests.Tasks != null)
        {
            var key = HasValid(m_Settings.requests.Tasks.get, "Tasks.get");
            if (!string.IsNullOrWhiteSpace(key))
            {
                // Each returned company is queried on its own connection, and its tasks are
                // appended after those of earlier companies.
                var EICompanies = GetCompanies(Company, User, true, false, false);
                if (EICompanies != null)
                {
                    foreach (var company in EICompanies)
                    {
                        var conn = company.NewSQLConnection(null, m_Logger);
                        if (conn != null)
                        {
                            conn.Open();

                            // The fragment from GetSqlFields must end in a FROM clause aliased T,
                            // because WHERE and ORDER BY are appended straight after it. The user
                            // filter is added only for a non-blank User, and the latest NextRun
                            // comes first, with ties ordered by Code.
                            var sql = "SELECT " + UPTask.GetSqlFields()
                                + (!string.IsNullOrWhiteSpace(User) ? "WHERE T.[TaskUser]=@User " : "")
                                + "ORDER BY T.[NextRun] DESC,T.[Code]";

                            // Declared outside the try so the cleanup after the catch can close
                            // readers that an exception left open.
                            SqlDataReader? dataReader = null;
                            SqlDataReader? dataReaderSteps = null;

                            try
                            {
                                SqlCommand command = new SqlCommand(sql, conn);
                                if (!string.IsNullOrWhiteSpace(User)) command.Parameters.AddWithValue("@User", User);

                                dataReader = command.ExecuteReader();
                                while (dataReader.Read())
                                {
                                    UPTask item = new UPTask(dataReader);
                                    // Stamps the source company so tasks merged from several
                                    // databases stay distinguishable.
                                    item.company = company.company;

                                    if (item.task != null)
                                    {
                                        // A second reader is opened while dataReader is still open
                                        // on the same connection. This needs multiple active
                                        // result sets enabled, or ExecuteReader throws and the
                                        // catch ends this company's loop.
                                        var sqlTaskSteps = "SELECT " + UPTaskStep.GetSqlFields() + "WHERE TS.[Code]=@Code ORDER BY [Step]";
                                        SqlCommand commandTaskSteps = new SqlCommand(sqlTaskSteps, conn);
                                        commandTaskSteps.Parameters.AddWithValue("@Code", item.task);

                                        dataReaderSteps = commandTaskSteps.ExecuteReader();
                                        while (dataReaderSteps.Read())
                                        {
                                            var step = new UPTaskStep(dataReaderSteps);
                                            // Steps starts null, so the first step creates a
                                            // one-element sequence and later ones are appended in
                                            // Step order; steps 1, 2 and 3 give Steps = [1, 2, 3].
                                            if (item.Steps != null) item.Steps = item.Steps.Append(step);
                                            else item.Steps = Enumerable.Range(1, 1).Select(index => step);
                                        }
                                        // Closed after each task so the next task's step reader
                                        // can open on the same connection.
                                        dataReaderSteps.Close();
                                    }

                                    // Called only after the steps are attached, just before the
                                    // task joins the result.
                                    UPTask.Encrypt(item, key, null, m_Logger);
                                    IEResult = IEResult.Append(item);
                                }
                            }
                            catch (Exception e)
                            {
                                // Stops reading this company only; tasks already appended are
                                // kept, and the loop moves on to the next company.
                                K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetTasks", e);
                            }
                            if (dataReaderSteps != null) { if (!dataReaderSteps.IsClosed) dataReaderSteps.Close(); }
                            if (dataReader != null) { if (!dataReader.IsClosed) dataReader.Close(); }
                            conn.Close();
                        }
                    }
                }
            }
        }

        return IEResult;
    }

    [HttpPost("post")]
    public bool PostTask([FromBody] UPRunTask Task)
    {
        // Stays false unless the insert, and the run update when requested, each affect exactly
        // one row.
        bool Result = false;
        if (m_Settings != null && m_Settings.requests != null && m_Settings.requests.Tasks != null)
        {
            var key = HasValid(m_Settings.requests.Tasks.post, "Tasks.post");
            if (!string.IsNullOrWhiteSpace(key))
            {
                // Decrypts first, because company, task and the other fields are read only after
                // this.
                UPRunTask.Decrypt(Task, key, null, m_Logger);

                // Requires exactly one matching company with error 0 and a non-blank task name;
                // anything else returns false.
                var EICompanies = GetCompanies(Task.company, null, true, false, false);
                if (EICompanies != null
                && (EICompanies.Count() == 1)
                && !string.IsNullOrWhiteSpace(Task.task))
                {
                    var company = EICompanies.First();
                    if (company.error == 0)
                    {
                        var conn = company.NewSQLConnection(null, m_Logger);
                        if (conn != null)
                        {
                            conn.Open();

                            // Drops the milliseconds so runat holds whole seconds; 10:15:30.250
                            // becomes 10:15:30.000.
                            Task.runat = Task.runat.AddMilliseconds(-Task.runat.Millisecond);
                            var d2 = DateTime.Now;
                            d2.AddMilliseconds(-d2.Millisecond);

                            // TOP(1) with ORDER BY Step inserts the lowest matching step. A
                            // nonzero nextstep picks exactly that step, and a nonzero prevstep
                            // picks the first step after it; with steps 1, 2, 3 and 5, prevstep=2
                            // inserts step 3. RequestGUID joins code and step, so task ABC step 3
                            // gives §ABC§3. Login is the given user or the task's TaskUser. Aux
                            // parameters are appended to the job's Parameters, with a |; separator
                            // only when those are non-empty.
                            var sql = "INSERT INTO [UP_OnLine_Requests] ([RequestDate],[RequestGUID],[Login],[RunAtDate],[RunOnIdleTime],[Description],[Job],[JobFailTask],[JobFailTaskStep],[JobSuccessTask],[JobSuccessTaskStep],[Flt_UseDefault],[Set_UseDefault],[Parameters],[TBCreated],[TBModified],[TBCreatedID],[TBModifiedID]) "
                                + "SELECT TOP(1) '" + d2.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '§'+T.[Code]+'§'+ CONVERT(varchar, TS.[Step]), "
                                + (!string.IsNullOrWhiteSpace(Task.user) ? "@User" : "T.[TaskUser]") + ", '" + Task.runat.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', '0', J.[Description], J.[Code], T.[Code], TS.[OnFail], T.[Code], TS.[OnSuccess], '1', '1', J.[Parameters]"
                                + (!string.IsNullOrWhiteSpace(Task.stepauxparameters) ? "+CASE WHEN ISNULL(J.[Parameters],'')!='' THEN '|;' ELSE '' END+@StepAuxParameters" : "")
                                + ",GETDATE(),GETDATE(),-1,-1 FROM [UP_Tasks] T INNER JOIN [UP_TasksSteps] TS ON TS.[Code]=[T].Code INNER JOIN [UP_Jobs] J ON J.[Code]=TS.[Job] WHERE T.[Code]=@Task "
                                + ((Task.nextstep == null || Task.nextstep == 0) ? "" : "AND TS.[Step]=" + Task.nextstep.ToString() + " ")
                                + ((Task.prevstep == null || Task.prevstep == 0) ? "" : "AND TS.[Step]>" + Task.prevstep.ToString() + " ")
                                + "ORDER BY TS.[Step]";

                            try
                            {
                                SqlCommand command = new SqlCommand(sql, conn);
                                command.Parameters.AddWithValue("@Task", Task.task);
                                if (!string.IsNullOrWhiteSpace(Task.user)) command.Parameters.AddWithValue("@User", Task.user);
                                if (!string.IsNullOrWhiteSpace(Task.stepauxparameters)) command.Parameters.AddWithValue("@StepAuxParameters", Task.stepauxparameters);
                                // A task with no matching step inserts zero rows, so Result is
                                // false and the run update is skipped.
                                Result = (command.ExecuteNonQuery() == 1);
                            }
                            catch (Exception e)
                            {
                                K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "PostTask", e);
                            }

                            // Runs only after a successful insert and when updaterun is explicitly
                            // true. Its outcome overwrites Result, so a good insert followed by a
                            // failed update returns false.
                            if (Result)
                                if (Task.updaterun != null)
                                    if (Task.updaterun == true)
                                    {
                                        // Sets PrevRun to runat and has the database function
                                        // UP_NextRunDate compute NextRun from the task code and
                                        // that same runat.
                                        var sqlUpdRun = "UPDATE [UP_Tasks] SET [PrevRun]='" + Task.runat.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "', [NextRun]=dbo.UP_NextRunDate(Code, '" + Task.runat.ToString("s", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "') WHERE [Code]=@Task";

                                        try
                                        {
                                            SqlCommand command = new SqlCommand(sqlUpdRun, conn);
                                            command.Parameters.AddWithValue("@Task", Task.task);
                                            Result = (command.ExecuteNonQuery() == 1);
                                        }
                                        catch (Exception e)
                                        {
                                            K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "PostTask", e);
                                        }
                                    }
                            // Reached on every path that opened the connection, whether or not the
                            // insert or update succeeded.
                            conn.Close();
                        }
                    }
                }
            }
        }

        return Result;
    }
}
