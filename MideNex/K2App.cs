using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace MideNex
{
    /// <summary>
    /// Used for serializing the static meta data.
    /// </summary>
    public class K2App
    {
        /// <summary>
        /// Returns or sets the  name of the application.
        /// </summary>
        public string name { get; set; } = string.Empty;
        /// <summary>
        /// Returns the users connected to the application.
        /// </summary>
        public ICollection<K2AppUser> users { get; private set; }
        /// <summary>
        /// A supporting method to remove expired users.
        /// </summary>
        private bool PurgeExpired(string ToBeRenewed)
        {
            bool ToBeRenewedNotDetected = false;

            if (users != null)
            {
                foreach (K2AppUser usr in users.Reverse())
                {
                    /* remove the expired users but renew the one */
                    if (usr.name == ToBeRenewed)
                    {
                        usr.Renew();
                        ToBeRenewedNotDetected = true;
                    }
                    else if (usr.expiry < System.DateTime.Now)
                    {
                        users.Remove(usr);
                    }
                }
            }

            return ToBeRenewedNotDetected;
        }
        /// <summary>
        /// Check if a user require to be connected to an application.
        /// </summary>
        /// <param name="User">The login of the user.</param>
        /// <param name="MaxUsers">The maximuum number of users that can be assigned to an application.</param>
        /// <returns>False when the app cannot be assigned to the user.</returns>
        public bool User(string User, int MaxUsers)
        {
            /* purge also expired users */
            bool renewed = this.PurgeExpired(User);
            if (renewed) return true;

            if ((users != null && users.Count < MaxUsers) || (users == null && MaxUsers > 0))
            {
                K2AppUser appUser = new K2AppUser() { name = User };
                if (appUser != null)
                {
                    if (users != null) users = users.Append<K2AppUser>(appUser).ToList();
                    else users = new List<K2AppUser>() { appUser };

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Remove the user from the list of connected user.
        /// </summary>
        /// <param name="User">The user to be removed.</param>
        public void Remove(string User)
        {
            if (users != null)
            {
                foreach (K2AppUser usr in users.Reverse())
                {
                    if (usr.name == User) users.Remove(usr);
                }
            }
        }
        /// <summary>
        /// Create a new instance of K2App class object
        /// </summary>
        public K2App()
        {
        }
        /// <summary>
        /// Copy constructor for the K2App class object
        /// </summary>
        public K2App(K2App refApp)
        {
            this.name = refApp.name;
            if (refApp.users != null)
            {
                foreach (K2AppUser p in refApp.users)
                {
                    if (users != null) users = users.Append<K2AppUser>(new K2AppUser(p)).ToList();
                    else users = new List<K2AppUser>() { new K2AppUser(p) };
                }
            }
        }
        /// <summary>
        /// Encrypts the application information.
        /// </summary>
        /// <param name="app">A reference to the app object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Encrypt(K2App app, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (!string.IsNullOrWhiteSpace(app.name)) app.name = K2Crypt.EncryptString(app.name, Key, ServiceLog, Logger);

            if (app.users != null)
            {
                foreach (K2AppUser usr in app.users)
                    K2AppUser.Encrypt(usr, Key, ServiceLog, Logger);
            }
        }
    }
}
