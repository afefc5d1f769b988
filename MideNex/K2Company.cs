namespace MideNex
{
    /// <summary>
    /// Object used for validating a company data.
    /// </summary>
    public class K2Company : K2CompanySql
    {
        /// <summary>
        /// Indicator of the particular error occured in the validation.
        /// </summary>
        public enum K2Errors
        { 
            /// <summary>
            /// No error, the parameter was correct.
            /// </summary>
            none,
            /// <summary>
            /// The company is incorrectly configured, the DBOwner login is missing.
            /// </summary>
            noDBOwnerLogin,
            /// <summary>
            /// The company is incorrectly configured, the DB server login password is missing.
            /// </summary>
            noDBServerLoginPassword
        };
        /// <summary>
        /// Returns or set a value indicating a company error.
        /// </summary>
        public int error { get; set; }
        /// <summary>
        /// Returns or sets a value indicating the site of origin of the sql connection string.
        /// </summary>
        public bool M4GO { get; set; }
        /// <summary>
        /// Create a new instance of K2Company class object
        /// </summary>
        public K2Company() : base()
        {
            // A company built empty, as a deserializer builds it, is flagged M4GO. error starts at
            // 0, which equals K2Errors.none only because none is the first member.
            M4GO = true;
        }
        /// <summary>
        /// Copy constructor for the K2Company class object
        /// </summary>
        /// <param name="sql">The company from the CALRELIO-Server appsettings.json.</param>
        public K2Company(K2CompanySql sql) : base(sql)
        {
            // A company copied from a K2CompanySql section is flagged as not M4GO, so callers can
            // tell the two origins apart.
            M4GO = false;
        }
    }
}
