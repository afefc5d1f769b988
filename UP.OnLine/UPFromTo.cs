using MeldeVia.Server;
namespace UP.OnLine
{
    /// <summary>
    /// From - To
    /// </summary>
    public class UPFromTo
    {
        /// <summary>
        /// From value
        /// </summary>
        public string from { get; set; }
        /// <summary>
        /// To value
        /// </summary>
        public string to { get; set; }
        /// <summary>
        /// Encrypt data
        /// </summary>
        /// <param name="Key">Key</param>
        internal void Encrypt(string Key)
        {
            // Each bound is checked on its own, so an open-ended range keeps its empty bound
            // unencrypted.
            if (!string.IsNullOrWhiteSpace(from))
                from = K2Crypt.EncryptString(from, Key);
            if (!string.IsNullOrWhiteSpace(to))
                to = K2Crypt.EncryptString(to, Key);
        }
    }
}
