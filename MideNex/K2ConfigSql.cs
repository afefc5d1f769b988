namespace MideNex
{
    /// <summary>
    /// Object used for the sql settings of the CALRELIO environment.
    /// </summary>
    public class K2ConfigSql : K2Sql
    {
        /// <summary>
        /// Returns or sets the boolean indicating if missing entries should be created in the companies table.
        /// </summary>
        public bool? syncro { get; set; }
        /// <summary>
        /// Returns or sets the string privatekey representing the secret encryption key.
        /// </summary>
        public string privatekey { get; set; }
        /// <summary>
        /// Create a new instance of K2ConfigSql class object
        /// </summary>
        public K2ConfigSql()
        {
        }
        /// <summary>
        /// Copy constructor for the K2ConfigSql class object
        /// </summary>
        /// <param name="refSql">The sql section from the local K2_Server appsettings.json.</param>
        public K2ConfigSql(K2ConfigSql refSql)
        {
            // Merges into a blank instance; syncro stays null unless the source sets it.
            Merge(refSql);
        }
        /// <summary>
        /// Copy the options from the sql section.
        /// </summary>
        /// <param name="envConfigSql">The sql section from the local K2_Server appsettings.json.</param>
        public void Merge(K2ConfigSql envConfigSql)
        {
            // Base settings are merged first. The null test below covers only syncro and
            // privatekey.
            base.Merge(envConfigSql);
            if (envConfigSql != null)
            {
                // syncro is nullable so that an absent setting can be told from an explicit false.
                // An explicit false from the section does replace true.
                if (envConfigSql.syncro.HasValue) syncro = envConfigSql.syncro;
                // Only a non-blank key replaces the current one, so an empty entry never erases a
                // configured key.
                if (!string.IsNullOrWhiteSpace(envConfigSql.privatekey)) privatekey = envConfigSql.privatekey;
            }
        }
    }
}
