/*
 * Supplies a short-lived GUID token type and a base controller with shared token checks and
 * company lookup. Validation and token issuing both go through a new Tokens controller built from
 * this base's logger and settings, with the request's connection passed in when there is one.
 * GetCompanies merges companies from two places: a query against the system SQL database and the
 * configured compsql list. Each company kept after the Bad filter is encrypted with the caller's
 * token before it is returned.
 */
using K2_ServerAPI.Controllers;
using MideNex;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace K2_ServerAPI
{
    /// <summary>
    /// Holds a random GUID with creation and expiry times taken from local DateTime.Now; expiry
    /// starts 30 minutes after construction.
    /// </summary>
    internal class K2InternalToken
    {
        public K2InternalToken()
        {
        }

        public string Token { get { return m_Token.ToString(); } }
        internal DateTime Creation { get { return m_Creation; } }
        public DateTime Expiry { get { return m_Expiry; } }

        /// <summary>
        /// Moves expiry to 30 minutes from the call, not from the old expiry, so a token renewed at
        /// minute 25 lasts until minute 55.
        /// </summary>
        internal void Renew()
        {
            m_Expiry = DateTime.Now.AddMinutes(30);
        }

        private Guid m_Token = Guid.NewGuid();
        private DateTime m_Creation = DateTime.Now;
        private DateTime m_Expiry = DateTime.Now.AddMinutes(30);
    }

    public class K2ControllerBase : ControllerBase
    {
        protected readonly Microsoft.Extensions.Logging.ILogger m_Logger;
        protected readonly K2SettingsAPI m_Settings;

        private bool? m_M4GO;
        /// <summary>
        /// Computed once per controller instance on first read, then cached in m_M4GO, so the file
        /// check runs at most once per instance.
        /// </summary>
        protected bool M4GO
        {
            get
            {
                if (!m_M4GO.HasValue)
                {
                    m_M4GO = IsM4GO();
                }
                return m_M4GO.Value;
            }
        }

        static public bool IsM4GO()
        {
            // Removes that directory tail from the base directory and looks for Installation.ver
            // in what remains; the result is true only if that file exists.
            return System.IO.File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace("\\Applications\\ResKit2C\\K2_Server\\K2_ServerAPI", ""), "Installation.ver"));
        }

        public K2ControllerBase(Microsoft.Extensions.Logging.ILogger<ControllerBase> Logger,
                                IOptions<K2SettingsAPI> Settings) : base()
        {
            m_Logger = Logger;
            m_Settings = Settings.Value;
        }

        /// <summary>
        /// Takes settings directly rather than through IOptions, for callers that build the
        /// controller outside dependency injection; HttpContext may then be null.
        /// </summary>
        internal K2ControllerBase(Microsoft.Extensions.Logging.ILogger Logger, K2SettingsAPI Settings) : base()
        {
            m_Logger = Logger;
            m_Settings = Settings;
        }

        internal bool IsValid(string Token, K2RequestAPICall APICall, string APIName)
        {
            // A blank token or a null APICall fails at once, with no token lookup.
            if (!string.IsNullOrWhiteSpace(Token) && APICall != null)
            {
                Tokens TokensController = new Tokens(m_Logger, m_Settings);
                // Connection info is passed only while a request context exists, otherwise null.
                return TokensController.CheckTokenFor(Token, APICall, APIName, ((HttpContext != null) ? HttpContext.Connection : null));
            }
            return false;
        }

        internal string HasValid(K2RequestAPICall APICall, string APIName)
        {
            if ( APICall != null)
            {
                Tokens TokensController = new Tokens(m_Logger, m_Settings);
                // Returns whatever token string Tokens finds for this call, or an empty string
                // when APICall is null.
                return TokensController.GetTokenFor(APICall, APIName, ((HttpContext != null) ? HttpContext.Connection : null),false);
            }
            return string.Empty;
        }

        /// <summary>
        /// Bad chooses which companies are returned: null returns all, false returns only
        /// error-free ones, and true returns only ones with an error set.
        /// </summary>
        protected IEnumerable<K2Company> GetCompanies(string Token, string Company, string User, bool? Bad)
        {
            IEnumerable<K2Company> Result = Enumerable.Empty<K2Company>();
            if (m_Settings.syssql != null)
            {
                SqlConnection SQLutils = m_Settings.syssql!.NewSQLConnection(null, m_Logger);
                if (SQLutils != null)
                {
                    SQLutils.Open();
                    // The Login column is non-null only when the owner login joined as enabled,
                    // non-Windows and unlocked. The User column is @User when that login exists,
                    // else null. Company is matched with LIKE, so wildcard patterns work.
                    string SQL = "SELECT C.[Company],C.[CompanyDBServer],C.[CompanyDBName], (SELECT MIN(L2.[Login]) FROM [MSD_Logins] L2 WHERE L2.[Login]=L.[Login]) AS [Login]" +
                                 (!string.IsNullOrWhiteSpace(User) ? ", (SELECT MIN(L3.[Login]) FROM [MSD_Logins] L3 WHERE L3.[Login]=@User) AS [User] " : " ") +
                                 "FROM [MSD_Providers] P INNER JOIN [MSD_Companies] C ON C.[ProviderId]=P.[ProviderId] " +
                                 "LEFT OUTER JOIN [MSD_Logins] L ON L.[LoginId]=C.[CompanyDBOwner] AND L.[Disabled]=0 AND L.[WindowsAuthentication]=0 AND L.[Locked]=0 " +
                                 "WHERE(P.[Provider]=@Provider) " +
                                 "AND C.[Disabled]=0 AND C.[Updating]=0 AND C.[IsValid]=1 " +
                                 (!string.IsNullOrWhiteSpace(Company) ? " AND C.[Company] LIKE @Company " : "") +
                                 "ORDER BY C.[Company]";

                    SqlDataReader? reader = null;
                    try
                    {
                        SqlCommand readcommand = new SqlCommand(SQL, SQLutils);
                        readcommand.Parameters.AddWithValue("@Provider", m_Settings.syssql!.M4GOsqlprovider);
                        if (!string.IsNullOrWhiteSpace(User))
                        {
                            readcommand.Parameters.AddWithValue("@User", User);
                        }
                        if (!string.IsNullOrWhiteSpace(Company))
                        {
                            readcommand.Parameters.AddWithValue("@Company", Company);
                        }
                        reader = readcommand.ExecuteReader();
                        while (reader.Read())
                        {
                            // Rows missing company, server or database name are skipped entirely.
                            if (!reader.IsDBNull(0) && !reader.IsDBNull(1) && !reader.IsDBNull(2))
                            {
                                K2Company Company2 = new K2Company();
                                Company2.company = reader.GetString(0);
                                Company2.server = reader.GetString(1);
                                Company2.database = reader.GetString(2);
                                Company2.timeout = m_Settings.syssql!.timeout;
                                if (!reader.IsDBNull(3))
                                {
                                    Company2.login = reader.GetString(3);
                                    // With no User given, the owner login also serves as the user;
                                    // with one given, a user unknown to MSD_Logins becomes null.
                                    if (!string.IsNullOrWhiteSpace(User))
                                    {
                                        if (!reader.IsDBNull(4))
                                        {
                                            Company2.user = reader.GetString(4);
                                        }
                                        else
                                        {
                                            Company2.user = null;
                                        }
                                    }
                                    else
                                    {
                                        Company2.user = Company2.login;
                                    }

                                    // If the company sits on the system server under the system
                                    // login (case-insensitive), the system password is reused and
                                    // no stored login lookup is done.
                                    if (string.Compare(Company2.server, m_Settings.syssql!.server, true) == 0 &&
                                        string.Compare(Company2.login, m_Settings.syssql!.login, true) == 0)
                                    {
                                        Company2.password = m_Settings.syssql!.password;
                                    }
                                    else
                                    {
                                        K2Login? UserLogin = m_Settings.syssql!.Get(Company2.server, Company2.login);
                                        if (UserLogin != null && UserLogin!.password != null)
                                        {
                                            Company2.password = UserLogin!.password;
                                        }
                                        else
                                        {
                                            // A stored login with no password marks the company
                                            // with an error instead of dropping it, so Bad=true
                                            // can list it.
                                            Company2.error = (int)K2Company.K2Errors.noDBServerLoginPassword;
                                        }
                                    }
                                }
                                else
                                {
                                    // No usable owner login: for example, a disabled owner makes
                                    // Login null, so the error is noDBOwnerLogin.
                                    Company2.error = (int)K2Company.K2Errors.noDBOwnerLogin;
                                }

                                // Example: an error company with Bad=false fails both the second
                                // and third tests and is left out.
                                if (!Bad.HasValue ||
                                    (Company2.error == (int)K2Company.K2Errors.none && !Bad.Value) ||
                                    (Company2.error != (int)K2Company.K2Errors.none && Bad.Value))
                                {
                                    K2CompanySql.Encrypt(Company2, Token, null, m_Logger);
                                    Result = Result.Append(Company2);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are logged and swallowed; rows read before the failure stay in
                        // Result.
                        K2ServiceLog.LogException(null, m_Logger, this.GetType().Name, "Get", e);
                    }
                    // The reader is closed before the connection, and this runs whether or not the
                    // read loop threw.
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                    }
                    SQLutils.Close();
                }
            }

            if (m_Settings.compsql != null)
            {
                foreach (K2CompanySql Source in m_Settings.compsql!)
                {
                    // Configured companies are matched with MideNex.Data.Like after single quotes
                    // in the pattern are doubled; a blank pattern keeps every entry.
                    if (string.IsNullOrWhiteSpace(Company) || MideNex.Data.Like(Source.company, Company.Replace("'", "''")))
                    {
                        // Copied from the configured entry so that setting user and encrypting do
                        // not change m_Settings.compsql.
                        K2Company Company2 = new K2Company(Source);
                        if (!string.IsNullOrWhiteSpace(User))
                        {
                            Company2.user = User;
                        }
                        if (!Bad.HasValue ||
                            (Company2.error == (int)K2Company.K2Errors.none && !Bad.Value) ||
                            (Company2.error != (int)K2Company.K2Errors.none && Bad.Value))
                        {
                            // Encrypted with the caller's token, just like companies from the
                            // database.
                            K2CompanySql.Encrypt(Company2, Token, null, m_Logger);
                            Result = Result.Append(Company2);
                        }
                    }
                }
            }
            // Database companies come first in company-name order, then configured ones in list
            // order.
            return Result;
        }
    }
}
