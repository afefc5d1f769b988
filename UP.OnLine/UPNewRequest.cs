using MeldeVia.Server;
namespace UP.OnLine
{
    /// <summary>
    /// New request body
    /// </summary>
    public class UPNewRequest
    {
        /// <summary>
        /// Company to run the request.
        /// </summary>
        public string company { get; set; } = string.Empty;
        /// <summary>
        /// User to run the request.
        /// </summary>
        public string user { get; set; } = string.Empty;
        /// <summary>
        /// Job to run.
        /// </summary>
        public string job { get; set; } = string.Empty;
        /// <summary>
        /// Description of the pending execution.
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// Must contain parameter information (only for Filter) and other settings.
        /// </summary>
        public UPFilters Filters { get; set; }
        /// <summary>
        /// Must contain parameter information (only for Filter) and other settings.
        /// </summary>
        public UPSettings Settings { get; set; }
        /// <summary>
        /// Parameters in JSON format for the task.
        /// </summary>
        public string parameters { get; set; }
        /// <summary>
        /// Encrypt data
        /// </summary>
        /// <param name="Key">Key</param>
        internal void Encrypt(string Key)
        {
            // Each field is independent, so the order does not matter. The empty-string defaults
            // for company, user and job fail this check and stay empty.
            if (!string.IsNullOrWhiteSpace(company))
                company = K2Crypt.EncryptString(company, Key);
            if (!string.IsNullOrWhiteSpace(user))
                user = K2Crypt.EncryptString(user, Key);
            if (!string.IsNullOrWhiteSpace(description))
                description = K2Crypt.EncryptString(description, Key);
            if (!string.IsNullOrWhiteSpace(job))
                job = K2Crypt.EncryptString(job, Key);
            // The nested Filters and Settings objects are changed in place, so any other reference
            // to them now holds encrypted values. Calling Encrypt twice would encrypt them twice.
            if (Filters != null)
                Filters.Encrypt(Key);
            if (Settings != null)
                Settings.Encrypt(Key);
            // The JSON is encrypted as one string, not value by value.
            if (!string.IsNullOrWhiteSpace(parameters))
                parameters = K2Crypt.EncryptString(parameters, Key);
        }
    }
}
