using Microsoft.Extensions.Logging;

namespace MideNex
{
    /// <summary>
    /// Object used for the JSON representation of the machine information in a LockManager API service.
    /// </summary>
    public class K2Info
    {
        /// <summary>
        /// Returns the name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Returns the value.
        /// </summary>
        public string value { get; set; }
        /// <summary>
        /// Encrypts the machine information.
        /// </summary>
        /// <param name="info">A reference to the info object to be encrypted.</param>
        /// <param name="Key">The encryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Encrypt(K2Info info, string Key, K2ServiceLog ServiceLog = null, ILogger Logger = null)
        {
            if (!string.IsNullOrWhiteSpace(info.name)) info.name = K2Crypt.EncryptString(info.name, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(info.value)) info.value = K2Crypt.EncryptString(info.value, Key, ServiceLog, Logger);
        }
        /// <summary>
        /// Decrypts the machine information.
        /// </summary>
        /// <param name="info">A reference to the info object to be decrypted.</param>
        /// <param name="Key">The decryption key.</param>
        /// <param name="ServiceLog">The caller service log path.</param>
        /// <param name="Logger">The caller logger.</param>
        public static void Decrypt(K2Info info, string Key, K2ServiceLog ServiceLog, ILogger Logger)
        {
            if (!string.IsNullOrWhiteSpace(info.name)) info.name = K2Crypt.DecryptString(info.name, Key, ServiceLog, Logger);
            if (!string.IsNullOrWhiteSpace(info.value)) info.value = K2Crypt.DecryptString(info.value, Key, ServiceLog, Logger);
        }
    }
}
