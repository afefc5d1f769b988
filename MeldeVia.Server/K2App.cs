/*
 * Holds an application name and its users with expiry times, and decrypts them in place:
 * K2App.Decrypt replaces the name and hands each user to K2AppUser.Decrypt with the same key.
 */
using System;
using System.Collections.Generic;

namespace MeldeVia.Server
{
    public class K2App
    {
        public string name { get; set; }
        public IEnumerable<K2AppUser> users { get; set; }
        /// <summary>
        /// Blank or null names and a null users list are skipped, so only present values reach
        /// DecryptString.
        /// </summary>
        internal static void Decrypt(K2App app, string Key)
        {
            if (!String.IsNullOrWhiteSpace(app.name))
                app.name = K2Crypt.DecryptString(app.name, Key);
            if (app.users != null)
                foreach (K2AppUser user in app.users)
                    K2AppUser.Decrypt(user, Key);
        }
    }

    public class K2AppUser
    {
        public string name { get; set; }
        public DateTime expiry { get; set; }
        internal static void Decrypt(K2AppUser user, string Key)
        {
            if (!String.IsNullOrWhiteSpace(user.name))
                user.name = K2Crypt.DecryptString(user.name, Key);
        }
    }
}
