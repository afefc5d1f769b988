using MeldeVia.Server;
namespace UP.OnLine
{
    /// <summary>
    /// Filters
    /// </summary>
    public class UPFilters
    {
        /// <summary>
        /// Class or view to analyze.
        /// </summary>
        public string viewlike { get; set; }  // works with views
        /// <summary>
        /// A category id range
        /// </summary>
        public UPFromTo Category { get; set; }  // optional
        /// <summary>
        /// A unique id range
        /// </summary>
        public UPFromTo UniqueID { get; set; }  // optional
        /// <summary>
        /// Values of SEARCH REFERENCE as inclusion filter.
        /// </summary>
        public string referencelike { get; set; }
        /// <summary>
        /// Encrypt data
        /// </summary>
        /// <param name="Key">Key</param>
        internal void Encrypt(string Key)
        {
            // Null or whitespace-only values are left as they are. Each field is replaced with its
            // encrypted form in place, so a second call would encrypt the ciphertext again.
            if (!string.IsNullOrWhiteSpace(viewlike))
                viewlike = K2Crypt.EncryptString(viewlike, Key);
            // A null range is skipped. A present range encrypts its own bounds with the same key.
            if (Category != null)
                Category.Encrypt(Key);
            if (UniqueID != null)
                UniqueID.Encrypt(Key);
            if (!string.IsNullOrWhiteSpace(referencelike))
                referencelike = K2Crypt.EncryptString(referencelike, Key);
        }
    }
}
