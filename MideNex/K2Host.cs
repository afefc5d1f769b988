using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace MideNex
{
    /// <summary>
    /// Object used for the JSON representation of the host in a LockManager API service.
    /// </summary>
    public class K2Host
    {
        /// <summary>
        /// Returns the host dns name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Returns the host addresses.
        /// </summary>
        public IEnumerable<K2HostIP> ips { get; set; }
        /// <summary>
        /// Encrypts the host information.
        /// </summary>
        /// <param name="host">A reference to the host object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Encrypt(K2Host host, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (!string.IsNullOrWhiteSpace(host.name)) host.name = K2Crypt.EncryptString(host.name, Key, ServiceLog, Logger);

            if (host.ips != null)
            {
                foreach (K2HostIP ip in host.ips) K2HostIP.Encrypt(ip, Key, ServiceLog, Logger);
            }
        }
    }
}
