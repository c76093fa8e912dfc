using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;


namespace Torritix.QuickConnect.Connectors.AdConnector
{
    internal static class WellKnownAdFilters
    {
        private static readonly IDictionary<string, LdapFilter> _filters;

        static WellKnownAdFilters()
        {
            _filters = new Dictionary<string, LdapFilter>(System.StringComparer.OrdinalIgnoreCase);
            _filters.Add("user", LdapFilter.Parse("(&(objectCategory=person)(objectSid=*)(!(sAMAccountType:1.2.840.113556.1.4.804:=3)))"));
            _filters.Add("contact", LdapFilter.Parse("(&(objectCategory=person)(!(objectSid=*)))"));
            _filters.Add("computer", LdapFilter.Parse("(&(objectCategory=computer)(sAMAccountType=805306369))"));
            _filters.Add("group", LdapFilter.Parse("(&(objectCategory=group)(groupType=*))"));
            _filters.Add("organizationalUnit", LdapFilter.Parse("(objectCategory=organizationalUnit)"));
            _filters.Add("printQueue", LdapFilter.Parse("(objectCategory=printQueue)"));
            _filters.Add("volume", LdapFilter.Parse("(objectCategory=volume)"));
            _filters.Add("publicFolder", LdapFilter.Parse("(objectCategory=publicFolder)"));
        }

        public static IDictionary<string, LdapFilter> Map
        {
            get { return _filters; }
        }
    }
}
