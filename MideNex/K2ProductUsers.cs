namespace MideNex
{
    /// <summary>
    /// Object used for the node of a product users.
    /// </summary>
    public class K2ProductUsers
    {
        /// <summary>
        /// Returns the user name.
        /// </summary>
        public string login { get; set; }
        /// <summary>
        /// Is the default access for everybody for a service, false:denied.
        /// </summary>
        public bool? allow { get; set; }
        /// <summary>
        /// Is the default authorized setting of the option.
        /// </summary>
        public bool? deny { get; set; }
    }
}
