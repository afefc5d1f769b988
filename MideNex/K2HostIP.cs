using Microsoft.Extensions.Logging;

namespace MideNex
{
    /// <summary>
    /// Object used for the JSON representation of a host address in a LockManager API service.
    /// </summary>
    public class K2HostIP
    {
        /// <summary>
        /// Returns the mac address.
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// Returns the DNS suffix.
        /// </summary>
        public string dnssuffix { get; set; }
        /// <summary>
        /// Returns the IP address.
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// Encrypts the address information.
        /// </summary>
        /// <param name="IP">A reference to the IP object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        internal static void Encrypt(K2HostIP IP, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            // Each non-blank field is replaced in place by its encrypted form, and blank ones are
            // left as they are. A null IP throws. Calling this twice encrypts the values twice.
            if (!string.IsNullOrWhiteSpace(IP.mac)) IP.mac = K2Crypt.EncryptString(IP.mac, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(IP.dnssuffix)) IP.dnssuffix = K2Crypt.EncryptString(IP.dnssuffix, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(IP.address)) IP.address = K2Crypt.EncryptString(IP.address, Key, ServiceLog, Logger);
        }
    }
}
