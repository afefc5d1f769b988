using System;
using Microsoft.Extensions.Logging;
using Microsoft.Data.SqlClient;

namespace MideNex
{
    /// <summary>
    /// Object used for the sql of a company.
    /// </summary>
    public class K2CompanySql : K2Sql
    {
        /// <summary>
        /// Returns or sets the subscription part of the module connection string.
        /// </summary>
        public string subscription { get; set; }
        /// <summary>
        /// Returns or sets the company part of the module connection string.
        /// </summary>
        public string company { get; set; }
        /// <summary>
        /// Returns or sets the user part of the M4GO module connection string.
        /// </summary>
        public string user { get; set; }
        /// <summary>
        /// Create a new instance of K2CompanySql class object
        /// </summary>
        public K2CompanySql()
        {
        }
        /// <summary>
        /// Copy constructor for the K2CompanySql class object
        /// </summary>
        /// <param name="refSql">The company section from the module or service appsettings.json.</param>
        public K2CompanySql(K2CompanySql refSql)
        {
            // Merges into a blank instance, so any field the source leaves blank stays null.
            Merge(refSql);
        }
        /// <summary>
        /// Copy the options from the company section.
        /// </summary>
        /// <param name="envSql">The company section from the module or service appsettings.json.</param>
        public void Merge(K2CompanySql envSql)
        {
            // Base fields are merged first. The null test below guards only the fields declared in
            // this class.
            base.Merge(envSql);
            if (envSql != null)
            {
                // Only non-blank values override, so a section cannot clear a field. For example,
                // subscription "A" merged with "" or "  " stays "A".
                if (!string.IsNullOrWhiteSpace(envSql.subscription)) subscription = envSql.subscription;
                if (!string.IsNullOrWhiteSpace(envSql.company)) company = envSql.company;
                if (!string.IsNullOrWhiteSpace(envSql.user)) user = envSql.user;
            }
        }

        /// <summary>
        /// Decrypt an sql instance.
        /// </summary>
        /// <param name="sql">The sql object to be decrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Decrypt(K2CompanySql sql, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // Base members are decrypted first, then each non-blank field of this class. Blank
            // fields are skipped because Encrypt never changed them. An object that was never
            // encrypted would pass plain text to DecryptString.
            K2Sql.Decrypt(sql, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(sql.subscription)) sql.subscription = K2Crypt.DecryptString(sql.subscription, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(sql.company)) sql.company = K2Crypt.DecryptString(sql.company, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(sql.user)) sql.user = K2Crypt.DecryptString(sql.user, Key, ServiceLog, Logger);
        }
        /// <summary>
        /// Encrypt an sql instance.
        /// </summary>
        /// <param name="sql">The sql object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Encrypt(K2CompanySql sql, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // Mirrors Decrypt field for field, with the same blank-skipping rule, so a round trip
            // restores the values. A new field needs a line in both methods.
            K2Sql.Encrypt(sql, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(sql.subscription)) sql.subscription = K2Crypt.EncryptString(sql.subscription, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(sql.company)) sql.company = K2Crypt.EncryptString(sql.company, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(sql.user)) sql.user = K2Crypt.EncryptString(sql.user, Key, ServiceLog, Logger);
        }
    }
}
