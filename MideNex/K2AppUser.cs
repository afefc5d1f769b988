using System;
using Microsoft.Extensions.Logging;

namespace MideNex
{
    /// <summary>
    /// Used for serializing the static meta data.
    /// </summary>
    public class K2AppUser
    {
        /// <summary>
        /// Returns the the name of the user.
        /// </summary>
        public string name { get; internal set; } = "";
        /// <summary>
        /// Returns the the expiry date time of the user.
        /// </summary>
        public DateTime expiry { get; private set; } = System.DateTime.Now.AddHours(4);
        /// <summary>
        /// Create a new instance of K2AppUser class object
        /// </summary>
        public K2AppUser()
        {
        }
        /// <summary>
        /// Copy constructor for the K2AppUser class object
        /// </summary>
        public K2AppUser(K2AppUser refUser)
        {
            // A null refUser throws here. The copy keeps the source's expiry instead of starting a
            // new four-hour window.
            name = refUser.name;
            expiry = refUser.expiry;
        }
        /// <summary>
        /// Renew the expiry date.
        /// </summary>
        internal void Renew()
        {
            // Counts four hours from now on the local clock, not from the previous expiry, so
            // unused time is not carried over. It matches the property initializer.
            expiry = DateTime.Now.AddHours(4);
        }
        /// <summary>
        /// Encrypt the members of a instance of a K2AppUser class object.
        /// </summary>
        /// <param name="user">K2AppUser class object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        internal static void Encrypt(K2AppUser user, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // Only name is encrypted; expiry stays a plain DateTime. A blank name is left
            // unchanged. A second call would encrypt the already encrypted name.
            if (!string.IsNullOrWhiteSpace(user.name)) user.name = K2Crypt.EncryptString(user.name, Key, ServiceLog, Logger);
        }
    }
}
