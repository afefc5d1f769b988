using MeldeVia.Server;
namespace UP.OnLine
{
    /// <summary>
    /// Service status
    /// </summary>
    public class UPServiceStatus
    {
        /// <summary>
        /// code
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// description
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// Decrypt data
        /// </summary>
        /// <param name="Key">Key</param>
        internal void Decrypt(string Key)
        {
            // Only description is decrypted. code stays a plain integer. The value is replaced in
            // place, so this should run once per received status.
            if (!string.IsNullOrWhiteSpace(description))
                description = K2Crypt.DecryptString(description, Key);
        }
    }
}
