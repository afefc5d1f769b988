using MeldeVia.Server;
namespace UP.OnLine
{
    /// <summary>
    /// Settings
    /// </summary>
    public class UPSettings
    {
        /// <summary>
        /// Enables hiding records that have been loaded previously.
        /// </summary>
        public bool hideexisting { get; set; }  // hide loaded objects
        /// <summary>
        /// Skip records that preexist
        /// </summary>
        public bool skipexisting { get; set; }  // don't load records that pre-exist
        /// <summary>
        /// Enables overwriting existing records.
        /// </summary>
        public bool updateexisting { get; set; }  // always overwrite even if nothing seems to change
        /// <summary>
        /// Enables showing hidden records.
        /// </summary>
        public bool showhidden { get; set; }
        /// <summary>
        /// Maximum number of records to process.
        /// </summary>
        public int maxrecords { get; set; }  // maximum number of merge
        /// <summary>
        /// If true when skipping to the next and this process ends, the next one will not start until the next scheduled check.
        /// Leave always true unless running tests.
        /// </summary>
        public bool continuous { get; set; }  // start another the moment the task is finished
        /// <summary>
        /// If not empty, the specified slaves are overwritten (ex. "1,2,3").
        /// </summary>
        public string overwriteslaves { get; set; }  // optionally overwrite slaves
        /// <summary>
        /// Encrypt data
        /// </summary>
        /// <param name="Key">Key</param>
        internal void Encrypt(string Key)
        {
            // This is the only text field, so it is the only one encrypted. The flags and
            // maxrecords stay plain. A slave list such as "1,2,3" is encrypted as a single string,
            // and a null or whitespace value is left unchanged.
            if (!string.IsNullOrWhiteSpace(overwriteslaves))
                overwriteslaves = K2Crypt.EncryptString(overwriteslaves, Key);
        }
    }
}
