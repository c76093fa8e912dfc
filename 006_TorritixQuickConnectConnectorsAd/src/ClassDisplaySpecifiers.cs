using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    /// <summary>
    /// A helper class for holding display specifiers for a class of objects. A display specifier
    /// defines how objects (attributes) are presented to administrators. This includes
    /// icons, friendly user interface text, and structure of property pages belonging to directory 
    /// objects. Display specifiers are stored as objects that are children of the 
    /// object CN=$GUID,CN=DisplaySpecifiers,CN=ConfigurationContainer. See 
    /// http://msdn2.microsoft.com/en-us/library/ms675362.aspx
    /// </summary>
    public class ClassDisplaySpecifiers
    {
        /// <summary>
        /// Fields start as empty strings rather than null, so callers can read them before they are
        /// filled.
        /// </summary>
        public string name = String.Empty;
        public string displayName = String.Empty;
        /// <summary>
        /// Propery names/display names mapping: 
        /// Suppose we have contact c with
        /// c.name = "Sample Contact"
        /// c.objectClass = "contact"
        /// and there is display specifier (as child object "contact") of class displaySpecifier
        ///  with following attributes:
        ///   attributeDisplayNames = 
        ///    "89,user-display-name,display-name-property"
        ///   showInAdvancedViewOnly = "FALSE"
        ///   name = "contact-Display"
        /// then this display specifier is associated with contact object
        /// and propertySpecifiers will contain mapping user-display-name => display-name-property
        /// So the administrator sees attribute "display-name-property" instead of "user-display-name".
        /// Note no dependency on "89" value.
        /// </summary>
        public readonly Dictionary<string, string> propertySpecifiers;

        /// <summary>
        /// Starts with zero capacity; the dictionary grows as mappings are added.
        /// </summary>
        public ClassDisplaySpecifiers()
            : this(0)
        { /* do nothing */ }

        public ClassDisplaySpecifiers(int capacity)
        {
            // Property names match case-insensitively, so lookups need not normalise attribute
            // case.
            this.propertySpecifiers = new Dictionary<string, string>(capacity,
                StringComparer.OrdinalIgnoreCase);
        }
    }
}
