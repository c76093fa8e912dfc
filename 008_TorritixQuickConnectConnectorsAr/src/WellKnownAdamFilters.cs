using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;


namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal static class WellKnownAdamFilters
    {
        private static readonly IDictionary<string, LdapFilter> _filters;

        static WellKnownAdamFilters()
        {
            _filters = new Dictionary<string, LdapFilter>(System.StringComparer.OrdinalIgnoreCase);
            _filters.Add("user", LdapFilter.Parse("(&(objectCategory=person)(objectClass=user))"));
            _filters.Add("group", LdapFilter.Parse("(objectCategory=group)"));
        }

        public static IDictionary<string, LdapFilter> Map
        {
            get { return _filters; }
        }
    }
}
