/*
 * Wraps a connector's parameter collection so its SunOne settings can be read and written as typed
 * properties. The constructor adds a default for every known key that is missing, which lets each
 * property index its key directly. Values stay stored as strings, parsed on every get and
 * formatted on every set. Naming attributes are kept in one parameter as a flat string of key and
 * value tokens, each followed by a semicolon, and converted to and from a case-insensitive
 * dictionary.
 */
namespace Torritix.QuickConnect.Migration.SunOne
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    public class ConnectionInfoHelper5x
    {
        /// <summary>
        /// These are the keys under which each setting is stored in the parameter collection.
        /// </summary>
        public static class SunOneParameters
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
            public const string NamingAttributes = "naming-attributes";
        }


        /// <summary>
        /// This is the caller's collection, not a copy: the constructor and every setter write into
        /// it directly.
        /// </summary>
        private readonly IConnectionParameterCollection connectionParameters;

        /// <summary>
        /// Defaults are used only for keys that are missing when the helper is constructed.
        /// </summary>
        private static string serverDefault                 = string.Empty;
        /// <summary>
        /// Formats to the string "389", which the Port getter parses back to 389.
        /// </summary>
        private static string portDefault                   = XmlConvert.ToString(389);
        private static string userDefault                   = "cn=directory manager";
        private static string passwordDefault               = string.Empty;
        /// <summary>
        /// Every flag defaults to the string "false", which bool.Parse accepts.
        /// </summary>
        private static string anonymousDefault              = XmlConvert.ToString(false);
        private static string delegationDefault             = XmlConvert.ToString(false);
        private static string fastBindDefault               = XmlConvert.ToString(false);
        private static string readonlyServerDefault        = XmlConvert.ToString(false);
        private static string secureSocketsLayerDefault     = XmlConvert.ToString(false);
        private static string serverBindDefault             = XmlConvert.ToString(false);
        private static string secureDefault                 = XmlConvert.ToString(false);
        private static string sealingDefault                = XmlConvert.ToString(false);
        private static string signingDefault                = XmlConvert.ToString(false);
        private static string defaultNamingAttributeDefault = "uid";
        /// <summary>
        /// Reading Map runs the WellKnownNamingAttributes static constructor first, so this default
        /// is the string built from that map's four pairs, each written as key;value;.
        /// </summary>
        private static string namingAttributesDefault       = WriteNamingAttributes(WellKnownNamingAttributes.Map);


        /// <summary>
        /// Only absent keys get a default; a value already in the collection, even an empty one, is
        /// kept as it is.
        /// </summary>
        public ConnectionInfoHelper5x(IConnectionParameterCollection connectionParameters)
        {
            this.connectionParameters = connectionParameters;

            if (!connectionParameters.Contains(SunOneParameters.Server))
            {
                connectionParameters.Add(SunOneParameters.Server, serverDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.Port))
            {
                connectionParameters.Add(SunOneParameters.Port, portDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.User))
            {
                connectionParameters.Add(SunOneParameters.User, userDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.Password))
            {
                // The password is the only parameter added with encryptValue set.
                connectionParameters.Add(SunOneParameters.Password, passwordDefault, encryptValue: true);
            }
            if (!connectionParameters.Contains(SunOneParameters.Anonymous))
            {
                connectionParameters.Add(SunOneParameters.Anonymous, anonymousDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.Delegation))
            {
                connectionParameters.Add(SunOneParameters.Delegation, delegationDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.FastBind))
            {
                connectionParameters.Add(SunOneParameters.FastBind, fastBindDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.ReadonlyServer))
            {
                connectionParameters.Add(SunOneParameters.ReadonlyServer, readonlyServerDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.SecureSocketsLayer))
            {
                connectionParameters.Add(SunOneParameters.SecureSocketsLayer, secureSocketsLayerDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.ServerBind))
            {
                connectionParameters.Add(SunOneParameters.ServerBind, serverBindDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.Secure))
            {
                connectionParameters.Add(SunOneParameters.Secure, secureDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.Sealing))
            {
                connectionParameters.Add(SunOneParameters.Sealing, sealingDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.Signing))
            {
                connectionParameters.Add(SunOneParameters.Signing, signingDefault);
            }
            if (!connectionParameters.Contains(SunOneParameters.DefaultNamingAttribute))
            {
                connectionParameters.Add(SunOneParameters.DefaultNamingAttribute, defaultNamingAttributeDefault);
            }
            // After this step every key in SunOneParameters is present, so the property accessors
            // below can index the collection directly.
            if (!connectionParameters.Contains(SunOneParameters.NamingAttributes))
            {
                connectionParameters.Add(SunOneParameters.NamingAttributes, namingAttributesDefault);
            }
        }

        #region Storage object properties correspond to connectors parameters with default values

        public string Server
        {
            get { return connectionParameters[SunOneParameters.Server].Value; }
            set { connectionParameters[SunOneParameters.Server].Value = value; }
        }

        public int Port
        {
            // int.Parse throws a FormatException if the stored text is not a whole number.
            get { return int.Parse(connectionParameters[SunOneParameters.Port].Value); }
            set { connectionParameters[SunOneParameters.Port].Value = value.ToString(); }
        }

        public string User
        {
            get { return connectionParameters[SunOneParameters.User].Value; }
            set { connectionParameters[SunOneParameters.User].Value = value; }
        }

        public string Password
        {
            get { return connectionParameters[SunOneParameters.Password].Value; }
            set { connectionParameters[SunOneParameters.Password].Value = value; }
        }

        public bool Anonymous
        {
            // bool.Parse ignores case, so it reads both "false" from the defaults and "True" or
            // "False" written by the setters; any other text throws a FormatException.
            get { return bool.Parse(connectionParameters[SunOneParameters.Anonymous].Value); }
            set { connectionParameters[SunOneParameters.Anonymous].Value = value.ToString(); }
        }

        public bool Delegation
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.Delegation].Value); }
            set { connectionParameters[SunOneParameters.Delegation].Value = value.ToString(); }
        }

        public bool FastBind
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.FastBind].Value); }
            set { connectionParameters[SunOneParameters.FastBind].Value = value.ToString(); }
        }

        public bool ReadonlyServer
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.ReadonlyServer].Value); }
            set { connectionParameters[SunOneParameters.ReadonlyServer].Value = value.ToString(); }
        }

        public bool SecureSocketsLayer
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.SecureSocketsLayer].Value); }
            set { connectionParameters[SunOneParameters.SecureSocketsLayer].Value = value.ToString(); }
        }

        public bool ServerBind
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.ServerBind].Value); }
            set { connectionParameters[SunOneParameters.ServerBind].Value = value.ToString(); }
        }

        public bool Secure
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.Secure].Value); }
            set { connectionParameters[SunOneParameters.Secure].Value = value.ToString(); }
        }

        public bool Sealing
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.Sealing].Value); }
            set { connectionParameters[SunOneParameters.Sealing].Value = value.ToString(); }
        }

        public bool Signing
        {
            get { return bool.Parse(connectionParameters[SunOneParameters.Signing].Value); }
            set { connectionParameters[SunOneParameters.Signing].Value = value.ToString(); }
        }

        public string DefaultNamingAttribute
        {
            get { return connectionParameters[SunOneParameters.DefaultNamingAttribute].Value; }
            set { connectionParameters[SunOneParameters.DefaultNamingAttribute].Value = value; }
        }

        /// <summary>
        /// Parses the stored string on every call and returns a new dictionary, so changes to it
        /// are kept only after they are passed to SaveNamingAttributes.
        /// </summary>
        public IDictionary<string, string> GetNamingAttributes()
        {
            var value = connectionParameters[SunOneParameters.NamingAttributes].Value;
            return ReadNamingAttributes(value);
        }

        public void SaveNamingAttributes(IDictionary<string, string> attrs)
        {
            // Replaces the whole stored string, so any pair not in attrs is dropped.
            connectionParameters[SunOneParameters.NamingAttributes].Value = WriteNamingAttributes(attrs);
        }

        /// <summary>
        /// This is the same collection passed to the constructor, including any defaults it added.
        /// </summary>
        public IConnectionParameterCollection ConnectionParameters
        {
            get { return connectionParameters; }
        }

        #endregion

        #region Assisting methods to transform naming attributes dictionary to string and vice versa

        /// <summary>
        /// Pairs tokens up in order, so "inetOrgPerson;uid;organizationalUnit;ou;" gives two
        /// entries; keys compare without regard to case, and a repeated key keeps its last value.
        /// </summary>
        private static IDictionary<string, string> ReadNamingAttributes(string str)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Empty entries are dropped, so "a;;b;" reads as the single pair a to b, and an empty
            // string gives an empty dictionary.
            var tokens = str.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            // An odd token count drops the last token, so "a;b;c" gives only the pair a to b.
            int count = (tokens.Length % 2 == 0) 
                ? tokens.Length 
                : tokens.Length - 1;
            for (int i = 0; i < count; i += 2)
            {
                result[tokens[i]] = tokens[i + 1];
            }

            return result;
        }

        /// <summary>
        /// Writes each pair as key;value; with a trailing semicolon, so one pair groupOfNames to cn
        /// becomes "groupOfNames;cn;"; an empty dictionary gives an empty string.
        /// </summary>
        private static string WriteNamingAttributes(IDictionary<string, string> attrs)
        {
            var str = new StringBuilder();
            // Aggregate is used here only to append in place; its return value, the same builder,
            // is discarded.
            attrs.Aggregate(str, (res, attr) => res.Append(attr.Key).Append(';').Append(attr.Value).Append(';'));
            return str.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Holds a fixed map of four pairs with case-insensitive keys, which is serialized as the
    /// default naming attributes.
    /// </summary>
    internal static class WellKnownNamingAttributes
    {
        private static readonly IDictionary<string, string> _namingAttributes;

        static WellKnownNamingAttributes()
        {
            _namingAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _namingAttributes.Add("groupOfNames", "cn");
            _namingAttributes.Add("groupOfUniqueNames", "cn");
            _namingAttributes.Add("inetOrgPerson", "uid");
            _namingAttributes.Add("organizationalUnit", "ou");
        }

        /// <summary>
        /// Returns the shared dictionary itself, so a caller that changes it changes the map for
        /// every later reader.
        /// </summary>
        public static IDictionary<string, string> Map
        {
            get { return _namingAttributes; }
        }
    }
}
