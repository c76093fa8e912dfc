/*
 * Presents a Novell connector's settings as typed properties; the settings are stored as string
 * entries in an IConnectionParameterCollection. The constructor adds a default for each key the
 * collection does not yet hold and leaves existing entries alone, so every getter can index its
 * key without a missing-key check. Each getter parses the stored string on every read, and each
 * setter writes a string straight back into the same collection. The collection exposed by
 * ConnectionParameters therefore always holds the current state. There are no naming attributes or
 * naming contexts here; paging options take their place.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Xml;

namespace Torritix.QuickConnect.Migration.Novell
{
    /// <summary>
    /// Helper class to migrate QC5.0 Novell Connector settings.
    /// </summary>
    public class ConnectionInfoHelper5x
    {
        /// <summary>
        /// Kept by reference; the properties hold no copies, so all reads and writes go to this
        /// collection.
        /// </summary>
        private readonly IConnectionParameterCollection connectionParameters;

        /// <summary>
        /// Only absent keys get defaults. An existing entry whose text cannot be parsed is kept,
        /// and the matching typed getter throws when it is read. Calling this again on the same
        /// collection changes nothing.
        /// </summary>
        public ConnectionInfoHelper5x(IConnectionParameterCollection connectionParameters)
        {
            this.connectionParameters = connectionParameters;

            if (!connectionParameters.Contains(NovellParameters.Server))
            {
                connectionParameters.Add(NovellParameters.Server, serverDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.Port))
            {
                connectionParameters.Add(NovellParameters.Port, portDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.User))
            {
                connectionParameters.Add(NovellParameters.User, userDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.Password))
            {
                // The password is the only entry added with a third argument of true.
                connectionParameters.Add(NovellParameters.Password, passwordDefault, true);
            }

            if (!connectionParameters.Contains(NovellParameters.Anonymous))
            {
                connectionParameters.Add(NovellParameters.Anonymous, anonymousDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.Delegation))
            {
                connectionParameters.Add(NovellParameters.Delegation, delegationDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.FastBind))
            {
                connectionParameters.Add(NovellParameters.FastBind, fastBindDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.ReadonlyServer))
            {
                connectionParameters.Add(NovellParameters.ReadonlyServer, readonlyServerDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.SecureSocketsLayer))
            {
                connectionParameters.Add(NovellParameters.SecureSocketsLayer, secureSocketsLayerDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.ServerBind))
            {
                connectionParameters.Add(NovellParameters.ServerBind, serverBindDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.Secure))
            {
                connectionParameters.Add(NovellParameters.Secure, secureDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.Sealing))
            {
                connectionParameters.Add(NovellParameters.Sealing, sealingDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.Signing))
            {
                connectionParameters.Add(NovellParameters.Signing, signingDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.DefaultNamingAttribute))
            {
                connectionParameters.Add(NovellParameters.DefaultNamingAttribute, defaultNamingAttributeDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.UsePagingSearch))
            {
                connectionParameters.Add(NovellParameters.UsePagingSearch, usePagingSearchDefault);
            }

            if (!connectionParameters.Contains(NovellParameters.SearchPageSize))
            {
                connectionParameters.Add(NovellParameters.SearchPageSize, searchPageSizeDefault);
            }
        }

        public string Server
        {
            get { return connectionParameters[NovellParameters.Server].Value; }
            set { connectionParameters[NovellParameters.Server].Value = value; }
        }

        public int Port
        {
            // int.Parse throws FormatException for an empty or non-numeric stored value; the
            // default is 389.
            get { return int.Parse(connectionParameters[NovellParameters.Port].Value); }
            set { connectionParameters[NovellParameters.Port].Value = value.ToString(); }
        }

        public string User
        {
            get { return connectionParameters[NovellParameters.User].Value; }
            set { connectionParameters[NovellParameters.User].Value = value; }
        }

        public string Password
        {
            get { return connectionParameters[NovellParameters.Password].Value; }
            set { connectionParameters[NovellParameters.Password].Value = value; }
        }

        public bool Anonymous
        {
            // bool.Parse ignores case, so both the lowercase defaults from XmlConvert and the
            // 'True' or 'False' written by the setters read back correctly; other text throws
            // FormatException. The same holds for every boolean property here.
            get { return bool.Parse(connectionParameters[NovellParameters.Anonymous].Value); }
            set { connectionParameters[NovellParameters.Anonymous].Value = value.ToString(); }
        }

        public bool Delegation
        {
            get { return bool.Parse(connectionParameters[NovellParameters.Delegation].Value); }
            set { connectionParameters[NovellParameters.Delegation].Value = value.ToString(); }
        }

        public bool FastBind
        {
            get { return bool.Parse(connectionParameters[NovellParameters.FastBind].Value); }
            set { connectionParameters[NovellParameters.FastBind].Value = value.ToString(); }
        }

        public bool ReadonlyServer
        {
            get { return bool.Parse(connectionParameters[NovellParameters.ReadonlyServer].Value); }
            set { connectionParameters[NovellParameters.ReadonlyServer].Value = value.ToString(); }
        }

        public bool SecureSocketsLayer
        {
            get { return bool.Parse(connectionParameters[NovellParameters.SecureSocketsLayer].Value); }
            set { connectionParameters[NovellParameters.SecureSocketsLayer].Value = value.ToString(); }
        }

        public bool ServerBind
        {
            get { return bool.Parse(connectionParameters[NovellParameters.ServerBind].Value); }
            set { connectionParameters[NovellParameters.ServerBind].Value = value.ToString(); }
        }

        public bool Secure
        {
            get { return bool.Parse(connectionParameters[NovellParameters.Secure].Value); }
            set { connectionParameters[NovellParameters.Secure].Value = value.ToString(); }
        }

        public bool Sealing
        {
            get { return bool.Parse(connectionParameters[NovellParameters.Sealing].Value); }
            set { connectionParameters[NovellParameters.Sealing].Value = value.ToString(); }
        }

        public bool Signing
        {
            get { return bool.Parse(connectionParameters[NovellParameters.Signing].Value); }
            set { connectionParameters[NovellParameters.Signing].Value = value.ToString(); }
        }

        public string DefaultNamingAttribute
        {
            get { return connectionParameters[NovellParameters.DefaultNamingAttribute].Value; }
            set { connectionParameters[NovellParameters.DefaultNamingAttribute].Value = value; }
        }

        public bool UsePagingSearch
        {
            // With the defaults, paging is on and the page size is 1000.
            get { return bool.Parse(connectionParameters[NovellParameters.UsePagingSearch].Value); }
            set { connectionParameters[NovellParameters.UsePagingSearch].Value = value.ToString(); }
        }

        public int SearchPageSize
        {
            // There is no range check: any integer text parses, including zero or negative values,
            // and the setter stores whatever it is given.
            get { return int.Parse(connectionParameters[NovellParameters.SearchPageSize].Value); }
            set { connectionParameters[NovellParameters.SearchPageSize].Value = value.ToString(); }
        }

        public IConnectionParameterCollection ConnectionParameters
        {
            get { return connectionParameters; }
        }

        /// <summary>
        /// Key names; the shared ones match the Generic LDAP keys, while the last two are specific
        /// to this connector.
        /// </summary>
        public static class NovellParameters
        {
            public const string Server = "server";
            public const string Port = "port";
            public const string User = "user";
            public const string Password = "password";
            public const string Anonymous = "anonymous";
            public const string Delegation = "delegation";
            public const string FastBind = "fast-bind";
            public const string ReadonlyServer = "readonly-server";
            public const string SecureSocketsLayer = "secure-sockets-layer";
            public const string ServerBind = "server-bind";
            public const string Secure = "secure";
            public const string Sealing = "sealing";
            public const string Signing = "signing";
            public const string DefaultNamingAttribute = "default-naming-attribute";
            public const string UsePagingSearch = "use-paging-search";
            public const string SearchPageSize = "search-page-size";
        }

        /// <summary>
        /// Defaults used only for keys missing at construction. Booleans are lowercase XML text,
        /// and port 389 is the standard LDAP port.
        /// </summary>
        private static string serverDefault = string.Empty;
        private static string portDefault = XmlConvert.ToString(389);
        private static string userDefault = string.Empty;
        private static string passwordDefault = string.Empty;
        private static string anonymousDefault = XmlConvert.ToString(false);
        private static string delegationDefault = XmlConvert.ToString(false);
        private static string fastBindDefault = XmlConvert.ToString(false);
        private static string readonlyServerDefault = XmlConvert.ToString(false);
        private static string secureSocketsLayerDefault = XmlConvert.ToString(false);
        /// <summary>
        /// Here server bind defaults to true and 'secure' to false, the reverse of the Generic LDAP
        /// defaults; the default naming attribute is 'cn' rather than 'uid'.
        /// </summary>
        private static string serverBindDefault = XmlConvert.ToString(true);
        private static string secureDefault = XmlConvert.ToString(false);
        private static string sealingDefault = XmlConvert.ToString(false);
        private static string signingDefault = XmlConvert.ToString(false);
        private static string defaultNamingAttributeDefault = "cn";
        private static string usePagingSearchDefault = XmlConvert.ToString(true);
        private static string searchPageSizeDefault = XmlConvert.ToString(1000);
    }
}
