using System;
using Microsoft.Extensions.Logging;

namespace MideNex
{
    /// <summary>
    /// Used for serializing the lock data.
    /// </summary>
    public class K2Lock
    {
        /// <summary>
        /// Returns or sets the name of the company.
        /// </summary>
        public string company { get; set; }
        /// <summary>
        /// Returns or sets the login of the user.
        /// </summary>
        public string user { get; set; }
        /// <summary>
        /// Returns or sets the name of the application.
        /// </summary>
        public string process { get; set; }
        /// <summary>
        /// Returns or sets the name of the locked table.
        /// </summary>
        public string table { get; set; }
        /// <summary>
        /// Returns or sets the token of the lock owner.
        /// </summary>
        public string tbtoken { get; set; }
        /// <summary>
        /// Returns or sets the IP address where there is a connection being made from.
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// Returns or sets the date of the lock.
        /// </summary>
        public DateTime? date { get; set; }
        /// <summary>
        /// Returns or sets the locked key.
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// Encrypts the lock information.
        /// </summary>
        /// <param name="lck">A reference to the lock object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Encrypt(K2Lock lck, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // Every string field is encrypted except date, which stays a readable DateTime?. Blank
            // fields are skipped here and again in Decrypt, so they remain blank after a round
            // trip.
            if (!string.IsNullOrWhiteSpace(lck.company)) lck.company = K2Crypt.EncryptString(lck.company, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.user)) lck.user = K2Crypt.EncryptString(lck.user, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.process)) lck.process = K2Crypt.EncryptString(lck.process, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.table)) lck.table = K2Crypt.EncryptString(lck.table, Key, ServiceLog, Logger);
            // tbtoken is encrypted like the other identifying fields, so comparing owner tokens
            // requires both locks to be in the same state.
            if (!string.IsNullOrWhiteSpace(lck.tbtoken)) lck.tbtoken = K2Crypt.EncryptString(lck.tbtoken, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.address)) lck.address = K2Crypt.EncryptString(lck.address, Key, ServiceLog, Logger);
            // lck.key is the locked record key, not the Key parameter used as the encryption key.
            if (!string.IsNullOrWhiteSpace(lck.key)) lck.key = K2Crypt.EncryptString(lck.key, Key, ServiceLog, Logger);
        }
        /// <summary>
        /// Decrypts the lock information.
        /// </summary>
        /// <param name="lck">A reference to the lock object to be unencrypted.</param>
        /// <param name="Key">The decryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Decrypt(K2Lock lck, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // This must list exactly the fields Encrypt lists. A field encrypted there but missed
            // here would stay cipher text after a round trip. Running this on a lock that was
            // never encrypted would feed plain text to DecryptString.
            if (!string.IsNullOrWhiteSpace(lck.company)) lck.company = K2Crypt.DecryptString(lck.company, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.user)) lck.user = K2Crypt.DecryptString(lck.user, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.process)) lck.process = K2Crypt.DecryptString(lck.process, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.table)) lck.table = K2Crypt.DecryptString(lck.table, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.tbtoken)) lck.tbtoken = K2Crypt.DecryptString(lck.tbtoken, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.address)) lck.address = K2Crypt.DecryptString(lck.address, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(lck.key)) lck.key = K2Crypt.DecryptString(lck.key, Key, ServiceLog, Logger);
        }
    }
}
