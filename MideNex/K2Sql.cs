/*
 * Holds SQL Server connection settings, combines them from several sources, and turns them into an
 * SqlConnection that is created but not opened. Merge copies only non-blank values, so each later
 * source overrides an earlier one field by field. Encrypt and Decrypt rewrite the stored strings
 * in place with a given key. NewSQLConnection gets its connection string from GetConnection, which
 * runs the stored password through K2Crypt.DecryptConfigValue only at that point, so the stored
 * password keeps its configured form. K2SysSql adds a provider name and a list of logins for each
 * server, and that list merges by position.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideNex
{
    public class K2Sql
    {
        public string server { get; set; } = null;

        public string database { get; set; } = null;

        public string login { get; set; } = null;

        public string password { get; set; } = null;

        /// <summary>
        /// Connect timeout in seconds. When it is null, GetConnection uses 30.
        /// </summary>
        public int? timeout { get; set; } = null;

        /// <summary>
        /// Returns an empty string unless server, database, login and password are all non-blank.
        /// NewSQLConnection treats that empty result as failure.
        /// </summary>
        private string GetConnection(K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (string.IsNullOrWhiteSpace(server) == false &&
                string.IsNullOrWhiteSpace(database) == false &&
                string.IsNullOrWhiteSpace(login) == false &&
                string.IsNullOrWhiteSpace(password) == false)
            {
                SqlConnectionStringBuilder sscn = new SqlConnectionStringBuilder();
                sscn.DataSource = server;
                // With Encrypt true and TrustServerCertificate false, the client requires TLS and
                // validates the server certificate.
                sscn.Encrypt = true;
                sscn.TrustServerCertificate = false;
                sscn.InitialCatalog = database;
                // PersistSecurityInfo true keeps the password readable in the connection's
                // ConnectionString after it is opened.
                sscn.PersistSecurityInfo = true;
                sscn.MultipleActiveResultSets = true;
                sscn.UserID = login;
                sscn.Password = K2Crypt.DecryptConfigValue(password, ServiceLog, Logger);
                // Example: a null timeout gives 30 seconds and a timeout of 5 gives 5.
                sscn.ConnectTimeout = timeout.HasValue ? timeout.Value : 30;
                return sscn.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// The returned connection is not opened, and the caller opens and disposes it. When this
        /// returns null, the error naming the database and server has already been logged.
        /// </summary>
        public SqlConnection NewSQLConnection(K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            SqlConnection rConn = null;
            string sConn = GetConnection(ServiceLog, Logger);
            if(string.IsNullOrWhiteSpace(sConn) == false)
            {
                rConn = new SqlConnection(sConn);
            }
            if (rConn is null)
            {
                K2ServiceLog.LogError(ServiceLog, Logger, GetType().Name, "NewSQLConnection", K2Translate.noSQLConnection(database, server));
            }

            return rConn;
        }
        public K2Sql() { }

        /// <summary>
        /// Copies through Merge, so blank fields in refSql stay null here, and a null refSql leaves
        /// every field null.
        /// </summary>
        public K2Sql(K2Sql refSql)
        {
            Merge(refSql);
        }

        /// <summary>
        /// Overlays non-blank values from envSql onto this instance and keeps the current value
        /// wherever the source is null or whitespace. A null source changes nothing. Example:
        /// server "A" merged with a source server of " " stays "A".
        /// </summary>
        public void Merge(K2Sql envSql)
        {
            if (envSql is not null)
            {
                if (string.IsNullOrWhiteSpace(envSql.server) == false)
                    server = envSql.server;
                if (string.IsNullOrWhiteSpace(envSql.database) == false)
                    database = envSql.database;
                if (string.IsNullOrWhiteSpace(envSql.login) == false)
                    login = envSql.login;
                if (string.IsNullOrWhiteSpace(envSql.password) == false)
                    password = envSql.password;
                // A timeout of 0 is not null, so it still overrides the current value.
                if (envSql.timeout is not null)
                    timeout = envSql.timeout;
            }
        }

        /// <summary>
        /// Replaces each non-blank string field of sql with K2Crypt's result under Key, in place.
        /// The timeout is left unchanged, and sql itself must not be null.
        /// </summary>
        public static void Decrypt(K2Sql sql, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (string.IsNullOrWhiteSpace(sql.server) == false)
                sql.server = K2Crypt.DecryptString(sql.server, Key, ServiceLog, Logger);
            if (string.IsNullOrWhiteSpace(sql.database) == false)
                sql.database = K2Crypt.DecryptString(sql.database, Key, ServiceLog, Logger);
            if (string.IsNullOrWhiteSpace(sql.login) == false)
                sql.login = K2Crypt.DecryptString(sql.login, Key, ServiceLog, Logger);
            if (string.IsNullOrWhiteSpace(sql.password) == false)
                sql.password = K2Crypt.DecryptString(sql.password, Key, ServiceLog, Logger);
        }

        /// <summary>
        /// Does the reverse of Decrypt, using the same field rules.
        /// </summary>
        public static void Encrypt(K2Sql sql, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (string.IsNullOrWhiteSpace(sql.server) == false)
                sql.server = K2Crypt.EncryptString(sql.server, Key, ServiceLog, Logger);
            if (string.IsNullOrWhiteSpace(sql.database) == false)
                sql.database = K2Crypt.EncryptString(sql.database, Key, ServiceLog, Logger);
            if (string.IsNullOrWhiteSpace(sql.login) == false)
                sql.login = K2Crypt.EncryptString(sql.login, Key, ServiceLog, Logger);
            if (string.IsNullOrWhiteSpace(sql.password) == false)
                sql.password = K2Crypt.EncryptString(sql.password, Key, ServiceLog, Logger);
        }
    }

    public class K2SysSql : K2Sql
    {

        public IEnumerable<K2SqlLogin> users { get; set; } = null;
        /// <summary>
        /// Returns the first login whose server and login both match, ignoring case. Returns null
        /// when users is null or nothing matches.
        /// </summary>
        public K2SqlLogin Get(string server, string login)
        {
            if (users is not null)
            {
                foreach (var u in users)
                {
                    if (string.Compare(u.server, server, true) == 0 &&
                        string.Compare(u.login, login, true) == 0)
                    {
                        return u;
                    }
                }
            }

            return null;
        }
        public string M4GOsqlprovider { get; set; } = "SQLOLEDB";

        public K2SysSql() { }
        public K2SysSql(K2SysSql refSql) 
        {
            Merge(refSql);
        }
        /// <summary>
        /// This hides K2Sql.Merge rather than overriding it, so only a call through a K2SysSql
        /// reference reaches this code. The base fields are merged first. Users merge by position:
        /// with 2 existing and 3 incoming, the first two are merged in place and a copy of the
        /// third is appended.
        /// </summary>
        public void Merge(K2SysSql envSysSql)
        {
            base.Merge(envSysSql);
            if(envSysSql is not null)
            {
                if (string.IsNullOrWhiteSpace(envSysSql.M4GOsqlprovider) == false)
                    M4GOsqlprovider = envSysSql.M4GOsqlprovider;

                if (envSysSql.users is not null)
                {
                    if (users is null)
                        users = Enumerable.Empty<K2SqlLogin>();
                    for (int t = 0; t < envSysSql.users.Count(); t++)
                        if (t < users.Count())
                            users.ElementAt(t).Merge(envSysSql.users.ElementAt(t));
                        else
                            users = users.Append(new K2SqlLogin(envSysSql.users.ElementAt(t)));
                }

            }
        }

    }
}
