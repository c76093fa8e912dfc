using System.Collections.Generic;


namespace Torritix.QuickConnect.Connectors.AdConnector
{
    internal static class WellKnownNamingAttributes
    {
        private static readonly IDictionary<string, string> _namingAttributes;

        static WellKnownNamingAttributes()
        {
            _namingAttributes = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
            _namingAttributes.Add("user", "CN");
            _namingAttributes.Add("contact", "CN");
            _namingAttributes.Add("computer", "CN");
            _namingAttributes.Add("group", "CN");
            _namingAttributes.Add("organizationalUnit", "OU");
            _namingAttributes.Add("printQueue", "CN");
            _namingAttributes.Add("volume", "CN");
            _namingAttributes.Add("publicFolder", "CN");
            _namingAttributes.Add("container", "CN");
        }

        public static IDictionary<string, string> Map
        {
            get { return _namingAttributes; }
        }
    }
}
