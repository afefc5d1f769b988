using System.Collections.Generic;

namespace MideNex
{
    /// <summary>
    /// Object used for the JSON representation of a menu item in the M4GO! Login Manager service.
    /// </summary>
    public class K2ModuleFragment
    {
        /// <summary>
        /// Returns/sets a member that can be internally used for marking the module to be deleted.
        /// </summary>
        public bool m_ToBeDeleted;
        /// <summary>
        /// Returns the menu item name.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// Is the default access for everybody for a service, false:denied.
        /// </summary>
        public bool? allow { get; set; }
        /// <summary>
        /// Is the default authorized setting of the option.
        /// </summary>
        public bool? deny { get; set; }
        /// <summary>
        /// Is the default access for everybody for a service, false:defined options.
        /// </summary>
        public bool? option { get; set; }
        /// <summary>
        /// Returns the collection of authorized users.
        /// </summary>
        public IEnumerable<K2ProductUsers> users { get; set; }

        /// <summary>
        /// users stays null until it is assigned, so check it before enumerating. m_ToBeDeleted is
        /// a public field, not a property, so serializers that read only properties, as
        /// System.Text.Json does by default, leave it out.
        /// </summary>
        public K2ModuleFragment()
        {
        }
    }
}
