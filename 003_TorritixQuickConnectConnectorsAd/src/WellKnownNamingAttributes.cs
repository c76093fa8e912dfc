using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    /// <summary>
    /// Well known naming attributes for ADAM objects
    /// </summary>
    internal static class WellKnownNamingAttributes
    {
        /// <summary>
        /// Maps an object class to the attribute that forms the first RDN component of its
        /// distinguished name.
        /// </summary>
        static readonly IDictionary<string, string> _namingAttributes;

        /// <summary>
        /// Initializes the <see cref="T:WellKnownNamingAttributes"/> class.
        /// </summary>
        static WellKnownNamingAttributes()
        {
            // Keys are compared ignoring case, so class names from callers may differ in case from
            // ClassNames.
            _namingAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _namingAttributes.Add(ClassNames.user, "CN");
            _namingAttributes.Add(ClassNames.group, "CN");
            // Only organizational units use OU; every other listed class uses CN.
            _namingAttributes.Add(ClassNames.organizationalUnit, "OU");
            _namingAttributes.Add(ClassNames.container, "CN");
        }

        /// <summary>
        /// Provides access to the naming attributes map
        /// </summary>
        /// <value>The map.</value>
        public static IDictionary<string, string> Map
        {
            // Classes not listed here have no entry, and the indexer throws KeyNotFoundException
            // for them.
            get { return _namingAttributes; }
        }
    }
}
