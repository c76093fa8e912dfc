using System;
using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    /// <summary>
    /// Holds well known common filters for ADAM objects.
    /// </summary>
    internal static class WellKnownAdamFilters
    {
        /// <summary>
        /// Dictionary mapping of well known LDAP filters for ADAM objects.
        /// </summary>
        static readonly IDictionary<string, LdapFilter> _filters;

        /// <summary>
        /// Initializes the <see cref="T:WellKnownAdamFilters"/> class.
        /// </summary>
        static WellKnownAdamFilters()
        {
            // build dictionary
            _filters = new Dictionary<string, LdapFilter>(StringComparer.OrdinalIgnoreCase);
            // The filter matches on both objectCategory and objectClass, so only person-category
            // user objects are returned.
            _filters.Add("user", LdapFilter.Parse("(&(objectCategory=person)(objectClass=user))"));
            // Groups are matched on objectCategory alone.
            _filters.Add("group", LdapFilter.Parse("(objectCategory=group)"));
        }

        /// <summary>
        /// Provides access to the filters map
        /// </summary>
        /// <value>The map.</value>
        public static IDictionary<string, LdapFilter> Map
        {
            // The same mutable dictionary is shared by every caller; lookups ignore case, so
            // "User" and "user" find the same filter.
            get { return _filters; }
        }
    }
}
