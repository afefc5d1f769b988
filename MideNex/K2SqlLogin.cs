using System;
using Microsoft.Extensions.Logging;
using Microsoft.Data.SqlClient;

namespace MideNex
{
    /// <summary>
    /// Object used for testing the login to a SQLServer.
    /// </summary>
    public class K2SqlLogin : K2Login
    {
        /// <summary>
        /// Returns or sets the SQLServer name or IP address.
        /// </summary>
        public string server { get; set; }
        /// <summary>
        /// Create a new instance of K2SqlLogin class object
        /// </summary>
        public K2SqlLogin()
        {
        }
        /// <summary>
        /// Copy constructor for the K2SqlLogin class object
        /// </summary>
        /// <param name="refLogin">The sql password section from the local K2_Server appsettings.json.</param>
        public K2SqlLogin(K2SqlLogin refLogin)
        {
            // Merges into a blank instance; a server left blank in the source stays null.
            Merge(refLogin);
        }
        /// <summary>
        /// Copy the options from the sql password section.
        /// </summary>
        /// <param name="envLogin">The sql password section from the local K2_Server appsettings.json.</param>
        public void Merge(K2SqlLogin envLogin)
        {
            // Base login fields are merged first. The null test below only protects server.
            base.Merge(envLogin);
            if (envLogin != null)
            {
                // A blank server never overrides an existing one, so an empty entry keeps the
                // previous server.
                if (!string.IsNullOrWhiteSpace(envLogin.server)) server = envLogin.server;
            }
        }
        /// <summary>
        /// Decrypt the string members of a k2 login object.
        /// </summary>
        /// <param name="l">A reference to the object to be decrypted.</param>
        /// <param name="Key">The decryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Decrypt(K2SqlLogin l, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // Base login members are decrypted before server, in the same order Encrypt uses. A
            // blank server is skipped on both sides, so it stays blank.
            K2Login.Decrypt(l, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(l.server)) l.server = K2Crypt.DecryptString(l.server, Key, ServiceLog, Logger);
        }
        /// <summary>
        /// Encrypt the string members of a k2 login object.
        /// </summary>
        /// <param name="l">A reference to the object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Encrypt(K2SqlLogin l, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // Mirrors Decrypt. Encrypting the same object twice leaves values that one Decrypt
            // cannot restore.
            K2Login.Encrypt(l, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(l.server)) l.server = K2Crypt.EncryptString(l.server, Key, ServiceLog, Logger);
        }
    }
}
