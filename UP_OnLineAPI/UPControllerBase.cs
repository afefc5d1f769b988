/*
 * Serves as the base for the API controllers: it fetches data from the server set in K2_Server and
 * checks company databases directly. Each fetch builds its own HttpClient, blocks on the async
 * calls, and on failure logs and returns an empty or null result instead of throwing. GetToken
 * supplies the token passed to the decrypt helpers, and HasValid runs IsAllowed before asking for
 * a checked token. GetCompanies records each SQL check's outcome in the company's error field, and
 * a static list lets companies that passed the release check skip it later.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Web;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;
using MideNex;
using UPData;
#endregion

namespace UP_OnLineAPI
  {
  public class UPControllerBase : ControllerBase
    {
    protected readonly ILogger m_Logger;
    protected readonly UPSettingsAPI m_Settings;

    /// <summary>
    /// Null until M4GO is first read, so the file check runs at most once per controller instance.
    /// </summary>
    private bool? m_M4GO;
    protected bool M4GO
      {
      get
        {
        if (!m_M4GO.HasValue)
          m_M4GO = IsM4GO();

        return m_M4GO.Value;
        }
      }

    public static bool IsM4GO()
      {
      // Removes the application's own folder segment from the base directory and looks for
      // Installation.ver there. For a base of D:\Root\Applications\UPie\UP_OnLine\UP_OnLineAPI\ it
      // checks D:\Root\Installation.ver. If the segment is absent, the base directory itself is
      // checked.
      return System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace("\\Applications\\UPie\\UP_OnLine\\UP_OnLineAPI", ""), "Installation.ver"));
      }

    public UPControllerBase(ILogger<ControllerBase> Logger, IOptions<UPSettingsAPI> Settings)
      {
      m_Logger = Logger;
      m_Settings = Settings.Value;
      }

    /// <summary>
    /// Returns the response body text of api/Tokens/token. It returns an empty string when
    /// K2_Server is not set, the status is not a success, or any exception occurs.
    /// </summary>
    protected string GetToken(bool bCheckOnly)
      {
      if (m_Settings.K2_Server != null)
        {
        using HttpClient client = new HttpClient();
        client.BaseAddress = m_Settings.K2_Server.Url();
        client.Timeout = m_Settings.K2_Server.Timeout(5);
        client.DefaultRequestHeaders.Accept.Clear();
        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));

        try
          {
          string sQuery = string.Empty;
          if (bCheckOnly)
            {
            // A check-only request also sends the caller's remote address, passed through
            // K2Crypt.EncryptConfigValue and URL-encoded, when a connection address is known.
            sQuery += "?CheckValid=true";
            if ((HttpContext != null) && (HttpContext.Connection.RemoteIpAddress != null))
              sQuery += "&RemoteAddress=" + HttpUtility.UrlEncode(K2Crypt.EncryptConfigValue(HttpContext.Connection.RemoteIpAddress.ToString(), null, m_Logger));
            }

          Task<HttpResponseMessage> getMessage = client.GetAsync("api/Tokens/token" + sQuery);
          getMessage.ConfigureAwait(false);
          // The async calls are made synchronous by waiting on the task and reading Result, since
          // the method returns a plain string.
          getMessage.Wait();
          if (getMessage.Result.IsSuccessStatusCode)
            {
            Task<string> readJsonTask = getMessage.Result.Content.ReadAsStringAsync();
            readJsonTask.ConfigureAwait(false);
            readJsonTask.Wait();

            return readJsonTask.Result;
            }
          else
            K2ServiceLog.LogAPINotCompleted(null, m_Logger, this.GetType().Name, "GetToken", getMessage.Result, client.BaseAddress?.ToString() + "api/Tokens/token");
          }
        catch (Exception exp)
          {
          K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetToken", exp);
          }
        }

      return string.Empty;
      }

    /// <summary>
    /// Gives a token only after both a non-null APICall and IsAllowed pass; callers treat the empty
    /// string as a refusal.
    /// </summary>
    internal string HasValid(K2RequestAPICall APICall, string APIName)
      {
      if (APICall != null && IsAllowed(APICall, APIName))
        return GetToken(true);

      return string.Empty;
      }

    private bool IsAllowed(K2RequestAPICall APICall, string APIName)
      {
      IPAddress remoteIpAddress = null;
      IPAddress localIpAddress = null;
      // Without an HttpContext both addresses stay null and are passed to APICall.IsAllowed as
      // such.
      if (HttpContext != null)
        {
        remoteIpAddress = HttpContext.Connection.RemoteIpAddress;
        localIpAddress = HttpContext.Connection.LocalIpAddress;
        }

      if ((APICall == null) || (!APICall.IsAllowed(out _, remoteIpAddress, localIpAddress)))
        {
        // A refusal is logged at information level, while a permitted call is logged only at debug
        // level.
        K2ServiceLog.LogInformation(null, m_Logger, this.GetType().Name, "IsAllowed", K2Translate.apiNotAllowed(APIName));
        return false;
        }

      K2ServiceLog.LogDebug(null, m_Logger, this.GetType().Name, "IsAllowed", K2Translate.apiAllowed(APIName));
      return true;
      }

    /// <summary>
    /// Static, so it is shared by every controller instance for the process lifetime; names are
    /// only added, never removed.
    /// </summary>
    protected static List<string> m_UPcheckedCompanies = new List<string>();

    /// <summary>
    /// Company, User and Bad=False go to the server as filters, while CheckRequests, CheckNotifies
    /// and Bad=true are applied locally. Each company is decrypted, checked against its own
    /// database, and marked with an error code. Error 100 means no connection; 101 an open or
    /// release query failure; 102 a release or status mismatch. Error 103 covers a missing user,
    /// worker lookup failure or no parameters row; 104 and 105 mean no notify or request flag is
    /// set.
    /// </summary>
    protected IEnumerable<UPCompany> GetCompanies(string Company, string User, bool CheckRequests, bool CheckNotifies, bool? Bad)
      {
      IEnumerable<UPCompany> companies = Enumerable.Empty<UPCompany>();
      if (m_Settings.K2_Server != null)
        {
        // Fetched first because the decrypt step below needs it.
        string token = GetToken(false);
        using HttpClient client = new HttpClient();
        client.BaseAddress = m_Settings.K2_Server.Url();
        client.Timeout = m_Settings.K2_Server.Timeout(5);
        client.DefaultRequestHeaders.Accept.Clear();
        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));

        try
          {
          // The first parameter added gets a question mark and later ones an ampersand. For
          // Company "A&B", no User and Bad false the path becomes
          // api/Companies/get?Company=A%26B&Bad=False.
          bool bQueryAdded = false;
          string sQuery = "api/Companies/get";

          if (!string.IsNullOrWhiteSpace(Company))
            {
            if (!bQueryAdded)
              {
              bQueryAdded = true;
              sQuery += "?";
              }
            else
              sQuery += "&";

            sQuery += "Company=" + HttpUtility.UrlEncode(Company);
            }

          if (!string.IsNullOrWhiteSpace(User))
            {
            if (!bQueryAdded)
              {
              bQueryAdded = true;
              sQuery += "?";
              }
            else
              sQuery += "&";

            sQuery += "User=" + HttpUtility.UrlEncode(User);
            }

          // Only Bad=false is passed to the server; a true value is filtered locally at the end of
          // the loop.
          if (Bad.HasValue && (!Bad.Value))
            {
            if (!bQueryAdded)
              {
              bQueryAdded = true;
              sQuery += "?";
              }
            else
              sQuery += "&";

            sQuery += "Bad=" + bool.FalseString;
            }

          Task<HttpResponseMessage> getMessage = client.GetAsync(sQuery);
          getMessage.ConfigureAwait(false);
          getMessage.Wait();
          if (getMessage.Result.IsSuccessStatusCode)
            {
            Task<IEnumerable<UPCompany>> readJsonTask = getMessage.Result.Content.ReadFromJsonAsync<IEnumerable<UPCompany>>();
            readJsonTask.ConfigureAwait(false);
            readJsonTask.Wait();

            // With an empty token the loop is skipped entirely, so no company is returned even
            // when the server answered with rows.
            if ((readJsonTask.Result != null) && (!string.IsNullOrWhiteSpace(token)))
              foreach (UPCompany company in readJsonTask.Result)
                {
                K2CompanySql.Decrypt(company, token, null, m_Logger);
                // A non-zero error here, whether it came from the server or from Decrypt, skips
                // every database check but still reaches the Bad filter.
                if (company.error == 0)
                  {
                  SqlConnection sqlCompany = company.NewSQLConnection(null, m_Logger);
                  if (sqlCompany != null)
                    {
                    try
                      {
                      sqlCompany.Open();
                      }
                    catch (Exception exp)
                      {
                      K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetCompanies", exp);
                      // The failure is recorded but the release check below still runs on this
                      // connection.
                      company.error = 101;
                      }
                    // A company already in the static list skips the release query; one with a
                    // null name is queried on every call because it is never added.
                    if ((company.company == null) || (!m_UPcheckedCompanies.Contains(company.company)))
                      {
                      string sCommand;
                      if (company.M4GO)
                        sCommand = "SELECT [DBRelease],[Status] FROM [TB_DBMark] WHERE [Application]='SpeedUP' AND [AddOnModule]='UP_OnLine'";
                      else
                        sCommand = "SELECT MAX([DBRelease]),'1' FROM [TB_MigrationsHistoryRows] WHERE [Application]='SpeedUP' AND [AddOnModule]='UP_OnLine'";
                      Microsoft.Data.SqlClient.SqlDataReader sqlResult = null;
                      try
                        {
                        Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(sCommand, sqlCompany);
                        sqlResult = cmd.ExecuteReader();
                        if (sqlResult.Read())
                          {
                          // Passes only when the release is non-null and at least UPOnLine_MinVer
                          // and the status is "1". A release of 12 against a minimum of 10 with
                          // status "1" passes and caches the company name.
                          if ((!sqlResult.IsDBNull(0)) && (sqlResult.GetInt16(0) >= company.UPOnLine_MinVer) && (!sqlResult.IsDBNull(1)) && (sqlResult.GetString(1) == "1"))
                            {
                            if (company.company != null)
                              m_UPcheckedCompanies.Add(company.company);
                            }
                          else
                            company.error = 102;
                          }
                        else
                          company.error = 101;
                        }
                      catch (Exception exp)
                        {
                        K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetCompanies", exp);
                        company.error = 101;
                        }
                      if ((sqlResult != null) && (!sqlResult.IsClosed))
                        sqlResult.Close();
                      }

                    if (company.error == 0)
                      {
                      // A company without a user cannot be matched to a worker and is marked 103.
                      if (!string.IsNullOrWhiteSpace(company.user))
                        {
                        string sCommandWorkerID = "SELECT TOP(1) [WorkerID],[Branch] FROM [RM_Workers] WHERE [CompanyLogin]=@CompanyLogin AND [Disabled]='0'";
                        Microsoft.Data.SqlClient.SqlDataReader sqlResultWorkerID = null;
                        try
                          {
                          Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(sCommandWorkerID, sqlCompany);
                          cmd.Parameters.AddWithValue("@CompanyLogin", company.user);
                          sqlResultWorkerID = cmd.ExecuteReader();
                          // When no enabled worker row matches, or either column is NULL, workerid
                          // and workerbranch keep their values and the error stays 0.
                          if (sqlResultWorkerID.Read() && (!sqlResultWorkerID.IsDBNull(0)) && (!sqlResultWorkerID.IsDBNull(1)))
                            {
                            company.workerid = sqlResultWorkerID.GetInt32(0);
                            company.workerbranch = sqlResultWorkerID.GetString(1);
                            // A blank branch becomes "*", the same wildcard the parameters query
                            // uses.
                            if (string.IsNullOrWhiteSpace(company.workerbranch))
                              company.workerbranch = "*";
                            }
                          }
                        catch (Exception exp)
                          {
                          K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetCompanies", exp);
                          company.error = 103;
                          }
                        if ((sqlResultWorkerID != null) && (!sqlResultWorkerID.IsClosed))
                          sqlResultWorkerID.Close();
                        }
                      else
                        company.error = 103;
                      }

                    // Runs only when the caller asked for at least one of the two checks.
                    if ((company.error == 0) && (CheckNotifies | CheckRequests))
                      {
                      string sCommandGood = "SELECT TOP (1) [NotifyFailure],[NotifySuccess],[ImportOnService],[ExportOnService],[ObjectOnService],[ShellOnService],[SQLOnService] FROM [K2_Parameters_UP_OnLine] WHERE ";
                      // Both a branch and a worker id are needed to add the worker-specific rows;
                      // otherwise only the general '*'/0 row is considered.
                      bool bWorkerFilter = (!string.IsNullOrWhiteSpace(company.workerbranch)) && company.workerid.HasValue;
                      if (bWorkerFilter)
                        sCommandGood += $"([ParametersBranch]=@ParametersBranch AND [ParametersWorker]={company.workerid.Value.ToString(NumberFormatInfo.InvariantInfo)}) OR ([ParametersBranch]='*' AND [ParametersWorker]='{company.workerid.Value.ToString(NumberFormatInfo.InvariantInfo)}') OR ([ParametersBranch]=@ParametersBranch AND [ParametersWorker]=0) OR ";

                      // Sorting by worker descending, then by branch with '*' mapped to an empty
                      // string, puts the most specific row first. For worker 7 in branch A the
                      // order is (A,7), (*,7), (A,0), (*,0), and only the first row is read.
                      sCommandGood += "([ParametersBranch]='*' AND [ParametersWorker]=0) ORDER BY [ParametersWorker] DESC, CASE WHEN [ParametersBranch]='*' THEN '' ELSE [ParametersBranch] END DESC";
                      Microsoft.Data.SqlClient.SqlDataReader sqlResultGood = null;
                      try
                        {
                        Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(sCommandGood, sqlCompany);
                        if (bWorkerFilter)
                          cmd.Parameters.AddWithValue("@ParametersBranch", company.workerbranch);
                        sqlResultGood = cmd.ExecuteReader();
                        if (sqlResultGood.Read())
                          {
                          // Each flag is true only for a non-null "1"; any other value or NULL
                          // reads as false.
                          company.NotifyFailure = (!sqlResultGood.IsDBNull(0)) && (sqlResultGood.GetString(0) == "1");
                          company.NotifySuccess = (!sqlResultGood.IsDBNull(1)) && (sqlResultGood.GetString(1) == "1");
                          company.ImportRequest = (!sqlResultGood.IsDBNull(2)) && (sqlResultGood.GetString(2) == "1");
                          company.ExportRequest = (!sqlResultGood.IsDBNull(3)) && (sqlResultGood.GetString(3) == "1");
                          company.ObjectRequest = (!sqlResultGood.IsDBNull(4)) && (sqlResultGood.GetString(4) == "1");
                          company.ShellRequest = (!sqlResultGood.IsDBNull(5)) && (sqlResultGood.GetString(5) == "1");
                          company.SQLRequest = (!sqlResultGood.IsDBNull(6)) && (sqlResultGood.GetString(6) == "1");

                          // The notify check takes precedence: a company failing it gets 104 and
                          // its request flags are not tested.
                          if (CheckNotifies && (!company.NotifySuccess.Value) && (!company.NotifyFailure.Value))
                            company.error = 104;
                          else if (CheckRequests)
                            {
                            if ((!company.ImportRequest.Value) && (!company.ExportRequest.Value) && (!company.ObjectRequest.Value) && (!company.ShellRequest.Value) && (!company.SQLRequest.Value))
                              company.error = 105;
                            }
                          }
                        else
                          company.error = 103;
                        }
                      catch (Exception exp)
                        {
                        K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetCompanies", exp);
                        company.error = 103;
                        }
                      if ((sqlResultGood != null) && (!sqlResultGood.IsClosed))
                        sqlResultGood.Close();
                      }
                    sqlCompany.Close();
                    }
                  else
                    company.error = 100;
                  }

                // A null Bad keeps every company, false keeps only those with error 0, and true
                // keeps only those with a non-zero error.
                if ((!Bad.HasValue) ||
                  ((((company.error == 0) && (!Bad.Value))) || ((company.error != 0) && (Bad.Value))))
                  {
                  companies = companies.Append(company);
                  }
                }
            }
          else
            K2ServiceLog.LogAPINotCompleted(null, m_Logger, this.GetType().Name, "GetCompanies", getMessage.Result, client.BaseAddress?.ToString() + "api/Companies/get");
          }
        catch (Exception exp)
          {
          K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetCompanies", exp);
          }
        }

      return companies;
      }

    /// <summary>
    /// Builds the query string the same way as GetCompanies from Company, User and Table and
    /// returns the decrypted locks. It returns an empty sequence when K2_Server is not set or any
    /// step fails.
    /// </summary>
    protected IEnumerable<K2Lock> GetLocks(string Company, string User, string Table)
      {
      IEnumerable<K2Lock> locks = Enumerable.Empty<K2Lock>();
      if (m_Settings.K2_Server != null)
        {
        string token = GetToken(false);
        using HttpClient client = new HttpClient();
        client.BaseAddress = m_Settings.K2_Server.Url();
        client.Timeout = m_Settings.K2_Server.Timeout(5);
        client.DefaultRequestHeaders.Accept.Clear();
        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));

        try
          {
          bool bQueryAdded = false;
          string sQuery = "api/Locks/get";

          if (!string.IsNullOrWhiteSpace(Company))
            {
            if (!bQueryAdded)
              {
              bQueryAdded = true;
              sQuery += "?";
              }
            else
              sQuery += "&";

            sQuery += "Company=" + HttpUtility.UrlEncode(Company);
            }

          if (!string.IsNullOrWhiteSpace(User))
            {
            if (!bQueryAdded)
              {
              bQueryAdded = true;
              sQuery += "?";
              }
            else
              sQuery += "&";

            sQuery += "User=" + HttpUtility.UrlEncode(User);
            }

          if (!string.IsNullOrWhiteSpace(Table))
            {
            if (!bQueryAdded)
              {
              bQueryAdded = true;
              sQuery += "?";
              }
            else
              sQuery += "&";

            sQuery += "Table=" + HttpUtility.UrlEncode(Table);
            }

          Task<HttpResponseMessage> getMessage = client.GetAsync(sQuery);
          getMessage.ConfigureAwait(false);
          getMessage.Wait();
          if (getMessage.Result.IsSuccessStatusCode)
            {
            Task<IEnumerable<K2Lock>> readJsonTask = getMessage.Result.Content.ReadFromJsonAsync<IEnumerable<K2Lock>>();
            readJsonTask.ConfigureAwait(false);
            readJsonTask.Wait();
            // A null body leaves locks as the empty sequence, so the decrypt loop below still runs
            // safely.
            if (readJsonTask.Result != null)
              locks = readJsonTask.Result;

            foreach (K2Lock loc in locks)
              {
              // Unlike GetCompanies, each lock is passed to Decrypt even when the token is empty.
              K2Lock.Decrypt(loc, token, null, m_Logger);
              }
            }
          else
            K2ServiceLog.LogAPINotCompleted(null, m_Logger, this.GetType().Name, "GetLocks", getMessage.Result, client.BaseAddress?.ToString() + "api/Locks/get");
          }
        catch (Exception exp)
          {
          K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetLocks", exp);
          }
        }

      return locks;
      }

    /// <summary>
    /// Looks up the web service for one subscription and returns it decrypted, or null when
    /// settings are missing, the response is blank or not a success, or an exception is thrown. The
    /// result is fetched again on every call.
    /// </summary>
    protected K2WebService GetSubscription(string Subscription)
      {
      K2WebService subscriptionWS = null;
      if (m_Settings != null)
        if (m_Settings.K2_Server != null)
          {
          string token = GetToken(false);
          using HttpClient client = new HttpClient();
          client.BaseAddress = m_Settings.K2_Server.Url();
          client.Timeout = m_Settings.K2_Server.Timeout(5);
          client.DefaultRequestHeaders.Accept.Clear();
          client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));

          try
            {
            Task<HttpResponseMessage> getMessage = client.GetAsync("api/LocalConfig/subscriptionurl?Subscription=" + HttpUtility.UrlEncode(Subscription));
            getMessage.ConfigureAwait(false);
            getMessage.Wait();
            if (getMessage.Result.IsSuccessStatusCode)
              {
              Task<string> result = getMessage.Result.Content.ReadAsStringAsync();
              result.ConfigureAwait(false);
              result.Wait();
              if (!string.IsNullOrWhiteSpace(result.Result))
                subscriptionWS = JsonConvert.DeserializeObject<K2WebService>(result.Result);
              }
            else
              K2ServiceLog.LogAPINotCompleted(null, m_Logger, this.GetType().Name, "GetSubscription", getMessage.Result, client.BaseAddress?.ToString() + "api/LocalConfig/subscriptionurl");
            }
          catch (Exception exp)
            {
            K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetSubscription", exp);
            }

          // Decrypt runs only on a deserialized object, after the request's try block, so it runs
          // once per fetched value.
          if (subscriptionWS != null)
            K2WebService.Decrypt(subscriptionWS, token, null, m_Logger);
          }

      return subscriptionWS;
      }

    /// <summary>
    /// Cached per controller instance after the first successful fetch; a failed fetch leaves it
    /// null so the next call tries again.
    /// </summary>
    private K2WebService m_LoginManager = null;
    /// <summary>
    /// Works like GetSubscription against api/LocalConfig/loginmanager, but returns the cached
    /// value without contacting the server once it is set.
    /// </summary>
    protected K2WebService GetLoginManagerWS()
      {
      if (m_LoginManager == null)
        if (m_Settings != null)
          if (m_Settings.K2_Server != null)
            {
            string token = GetToken(false);
            using HttpClient client = new HttpClient();
            client.BaseAddress = m_Settings.K2_Server.Url();
            client.Timeout = m_Settings.K2_Server.Timeout(5);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));

            try
              {
              Task<HttpResponseMessage> getMessage = client.GetAsync("api/LocalConfig/loginmanager");
              getMessage.ConfigureAwait(false);
              getMessage.Wait();
              if (getMessage.Result.IsSuccessStatusCode)
                {
                Task<string> result = getMessage.Result.Content.ReadAsStringAsync();
                result.ConfigureAwait(false);
                result.Wait();
                if (!string.IsNullOrWhiteSpace(result.Result))
                  m_LoginManager = JsonConvert.DeserializeObject<K2WebService>(result.Result);
                }
              else
                K2ServiceLog.LogAPINotCompleted(null, m_Logger, this.GetType().Name, "GetLoginManagerWS", getMessage.Result, client.BaseAddress?.ToString() + "api/LocalConfig/loginmanager");
              }
            catch (Exception exp)
              {
              K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetLoginManagerWS", exp);
              }

            if (m_LoginManager != null)
              K2WebService.Decrypt(m_LoginManager, token, null, m_Logger);
            }

      return m_LoginManager;
      }

    /// <summary>
    /// Cached the same way as m_LoginManager: set only by a successful fetch and retried while
    /// null.
    /// </summary>
    private K2WebService m_TbServices = null;
    /// <summary>
    /// Fetches api/LocalConfig/tbservices once per instance, decrypts it with a fresh token, and
    /// returns the cached value afterwards.
    /// </summary>
    protected K2WebService GetTbServicesWS()
      {
      if (m_TbServices == null)
        if (m_Settings != null)
          if (m_Settings.K2_Server != null)
            {
            string token = GetToken(false);
            using HttpClient client = new HttpClient();
            client.BaseAddress = m_Settings.K2_Server.Url();
            client.Timeout = m_Settings.K2_Server.Timeout(5);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/plain"));

            try
              {
              Task<HttpResponseMessage> getMessage = client.GetAsync("api/LocalConfig/tbservices");
              getMessage.ConfigureAwait(false);
              getMessage.Wait();
              if (getMessage.Result.IsSuccessStatusCode)
                {
                Task<string> result = getMessage.Result.Content.ReadAsStringAsync();
                result.ConfigureAwait(false);
                result.Wait();
                if (!string.IsNullOrWhiteSpace(result.Result))
                  m_TbServices = JsonConvert.DeserializeObject<K2WebService>(result.Result);
                }
              else
                K2ServiceLog.LogAPINotCompleted(null, m_Logger, this.GetType().Name, "GetTbServicesWS", getMessage.Result, client.BaseAddress?.ToString() + "api/LocalConfig/tbservices");
              }
            catch (Exception exp)
              {
              K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "GetTbServicesWS", exp);
              }

            if (m_TbServices != null)
              K2WebService.Decrypt(m_TbServices, token, null, m_Logger);
            }

      return m_TbServices;
      }
    }
  }
