using MeldeVia.Server;
using System;
namespace UP.OnLine
{
    /// <summary>
    /// Retry request body
    /// </summary>
    public class UPRetryRequest
    {
        /// <summary>
        /// Company to run the request.
        /// </summary>
        public string company { get; set; } = string.Empty;
        /// <summary>
        /// Date of queryid.
        /// </summary>
        public DateTime date { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Guid or first element of queryid.
        /// </summary>
        public string guid { get; set; } = string.Empty;
        /// <summary>
        /// Execution date and time.
        /// </summary>
        public DateTime runat { get; set; } = DateTime.Now;
        /// <summary>
        /// Encrypt data
        /// </summary>
        /// <param name="Key">Key</param>
        internal void Encrypt(string Key)
        {
            // Only company and guid are encrypted. The date and runat DateTime values go out as
            // they are. Empty defaults fail this check and stay empty.
            if (!string.IsNullOrWhiteSpace(company))
                company = K2Crypt.EncryptString(company, Key);
            if (!string.IsNullOrWhiteSpace(guid))
                guid = K2Crypt.EncryptString(guid, Key);
        }
    }
}
