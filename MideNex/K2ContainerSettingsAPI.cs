namespace MideNex
{
    /// <summary>
    /// Container for the API settings appsettings.json file.
    /// </summary>
    public class K2ContainerSettingsAPI
    {
        /// <summary>
        /// Returns or sets a reference to the appsettings.json file.
        /// </summary>
        public K2SettingsAPI settings { get; set; }
    }
}
