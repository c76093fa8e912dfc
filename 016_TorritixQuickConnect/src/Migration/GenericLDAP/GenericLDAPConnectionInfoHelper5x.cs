/*
 * Presents a Generic LDAP connector's settings as typed properties; the settings are held as
 * string entries in an IConnectionParameterCollection. The constructor first adds a default entry
 * for each key the collection lacks, so every later getter finds its entry. It then builds one
 * shared naming-contexts view from the naming-contexts entry. Scalar properties parse the stored
 * string on each read and write a string back on each set, and nothing is cached. Naming
 * attributes are stored as a semicolon-separated key/value list and naming contexts as an XML
 * string, and the nested helpers rewrite that whole string after every change they make.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration.GenericLDAP
{
    /// <summary>
    /// Helper class to migrate QC5.0 Generic LDAP Connector settings.
    /// </summary>
    public class GenericLDAPConnectionInfoHelper5x
    {
        /// <summary>
        /// The collection passed in, kept by reference: every property reads and writes its entries
        /// directly, so changes show up through the caller's reference and through
        /// ConnectionParameters alike.
        /// </summary>
        private readonly IConnectionParameterCollection connectionParameters;
        /// <summary>
        /// Created once in the constructor and returned by NamingContexts, so all callers share one
        /// list of naming contexts and its link to the naming-contexts entry.
        /// </summary>
        private readonly NamingContextsHelper ncHelper;

        /// <summary>
        /// Only missing keys are added; an existing entry keeps its value even if it is empty or
        /// unparsable, in which case the matching typed getter throws on read. Running it twice on
        /// the same collection adds nothing the second time. The static default fields are
        /// initialized before any instance is constructed, so using them here works although they
        /// are declared at the end of the class.
        /// </summary>
        public GenericLDAPConnectionInfoHelper5x(IConnectionParameterCollection connectionParameters)
        {
            this.connectionParameters = connectionParameters;

            if (!connectionParameters.Contains(GenericLDAPParameters.Server))
            {
                connectionParameters.Add(GenericLDAPParameters.Server, serverDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.Port))
            {
                connectionParameters.Add(GenericLDAPParameters.Port, portDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.User))
            {
                connectionParameters.Add(GenericLDAPParameters.User, userDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.Password))
            {
                // Unlike every other entry here, the password default is added with a third
                // argument of true.
                connectionParameters.Add(GenericLDAPParameters.Password, passwordDefault, true);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.UseServiceAccount))
            {
                connectionParameters.Add(GenericLDAPParameters.UseServiceAccount, useServiceAccountDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.Anonymous))
            {
                connectionParameters.Add(GenericLDAPParameters.Anonymous, anonymousDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.Delegation))
            {
                connectionParameters.Add(GenericLDAPParameters.Delegation, delegationDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.FastBind))
            {
                connectionParameters.Add(GenericLDAPParameters.FastBind, fastBindDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.ReadonlyServer))
            {
                connectionParameters.Add(GenericLDAPParameters.ReadonlyServer, readonlyServerDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.SecureSocketsLayer))
            {
                connectionParameters.Add(GenericLDAPParameters.SecureSocketsLayer, secureSocketsLayerDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.ServerBind))
            {
                connectionParameters.Add(GenericLDAPParameters.ServerBind, serverBindDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.Secure))
            {
                connectionParameters.Add(GenericLDAPParameters.Secure, secureDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.Sealing))
            {
                connectionParameters.Add(GenericLDAPParameters.Sealing, sealingDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.Signing))
            {
                connectionParameters.Add(GenericLDAPParameters.Signing, signingDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.DefaultNamingAttribute))
            {
                connectionParameters.Add(GenericLDAPParameters.DefaultNamingAttribute, defaultNamingAttributeDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.NamingAttributes))
            {
                connectionParameters.Add(GenericLDAPParameters.NamingAttributes, namingAttributesDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.NamingContexts))
            {
                connectionParameters.Add(GenericLDAPParameters.NamingContexts, namingContextsDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.UserAccountClassName))
            {
                connectionParameters.Add(GenericLDAPParameters.UserAccountClassName, userAccountClassNameDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.PwdAttrName))
            {
                connectionParameters.Add(GenericLDAPParameters.PwdAttrName, pwdAttrNameDefault);
            }

            if (!connectionParameters.Contains(GenericLDAPParameters.PwdAttrType))
            {
                connectionParameters.Add(GenericLDAPParameters.PwdAttrType, pwdAttrTypeDefault);
            }

            // Must come after the naming-contexts default is added: the indexer needs the entry to
            // exist, and an empty value makes the helper start with an empty list instead of
            // parsing XML.
            ncHelper = new NamingContextsHelper(this.connectionParameters[GenericLDAPParameters.NamingContexts]);
        }

        public string Server
        {
            get { return connectionParameters[GenericLDAPParameters.Server].Value; }
            set { connectionParameters[GenericLDAPParameters.Server].Value = value; }
        }

        public int Port
        {
            // Parsed on every read; a stored value that is not an integer, such as an empty
            // string, makes int.Parse throw FormatException. The default is 389.
            get { return int.Parse(connectionParameters[GenericLDAPParameters.Port].Value); }
            set { connectionParameters[GenericLDAPParameters.Port].Value = value.ToString(); }
        }

        public string User
        {
            get { return connectionParameters[GenericLDAPParameters.User].Value; }
            set { connectionParameters[GenericLDAPParameters.User].Value = value; }
        }

        public string Password
        {
            get { return connectionParameters[GenericLDAPParameters.Password].Value; }
            set { connectionParameters[GenericLDAPParameters.Password].Value = value; }
        }

        public bool UseServiceAccount
        {
            // bool.Parse ignores case, so both the lowercase 'true' written by the XmlConvert
            // defaults and the 'True' written by value.ToString() in the setters read back
            // correctly; any other text throws FormatException. The same holds for every boolean
            // property below.
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.UseServiceAccount].Value); }
            set { connectionParameters[GenericLDAPParameters.UseServiceAccount].Value = value.ToString(); }
        }

        public bool Anonymous
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.Anonymous].Value); }
            set { connectionParameters[GenericLDAPParameters.Anonymous].Value = value.ToString(); }
        }

        public bool Delegation
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.Delegation].Value); }
            set { connectionParameters[GenericLDAPParameters.Delegation].Value = value.ToString(); }
        }

        public bool FastBind
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.FastBind].Value); }
            set { connectionParameters[GenericLDAPParameters.FastBind].Value = value.ToString(); }
        }

        public bool ReadonlyServer
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.ReadonlyServer].Value); }
            set { connectionParameters[GenericLDAPParameters.ReadonlyServer].Value = value.ToString(); }
        }

        public bool SecureSocketsLayer
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.SecureSocketsLayer].Value); }
            set { connectionParameters[GenericLDAPParameters.SecureSocketsLayer].Value = value.ToString(); }
        }

        public bool ServerBind
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.ServerBind].Value); }
            set { connectionParameters[GenericLDAPParameters.ServerBind].Value = value.ToString(); }
        }

        public bool Secure
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.Secure].Value); }
            set { connectionParameters[GenericLDAPParameters.Secure].Value = value.ToString(); }
        }

        public bool Sealing
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.Sealing].Value); }
            set { connectionParameters[GenericLDAPParameters.Sealing].Value = value.ToString(); }
        }

        public bool Signing
        {
            get { return bool.Parse(connectionParameters[GenericLDAPParameters.Signing].Value); }
            set { connectionParameters[GenericLDAPParameters.Signing].Value = value.ToString(); }
        }

        public string DefaultNamingAttribute
        {
            get { return connectionParameters[GenericLDAPParameters.DefaultNamingAttribute].Value; }
            set { connectionParameters[GenericLDAPParameters.DefaultNamingAttribute].Value = value; }
        }

        public string UserAccountClassName
        {
            get { return connectionParameters[GenericLDAPParameters.UserAccountClassName].Value; }
            set { connectionParameters[GenericLDAPParameters.UserAccountClassName].Value = value; }
        }

        public string PwdAttrName
        {
            get { return connectionParameters[GenericLDAPParameters.PwdAttrName].Value; }
            set { connectionParameters[GenericLDAPParameters.PwdAttrName].Value = value; }
        }

        public QcAttributeType PwdAttrType
        {
            // Enum.Parse matches the stored name case-sensitively, so the default 'String' becomes
            // QcAttributeType.String, and an unknown name throws ArgumentException.
            get { return (QcAttributeType)Enum.Parse(typeof(QcAttributeType), connectionParameters[GenericLDAPParameters.PwdAttrType].Value); }
            set { connectionParameters[GenericLDAPParameters.PwdAttrType].Value = value.ToString(); }
        }

        public IDictionary<string, string> NamingAttributes
        {
            // Builds a new helper on each read by parsing the current naming-attributes entry, and
            // edits made through it are written back to that entry at once. The default naming
            // attribute is copied at creation. A helper taken earlier does not see changes made
            // through a later one, so its next write replaces them with its own dictionary.
            get { return new NamingAttributesHelper(connectionParameters[GenericLDAPParameters.DefaultNamingAttribute].Value, connectionParameters[GenericLDAPParameters.NamingAttributes]); }
        }

        public INamingAttributeLookuper NamingAttributeLookuper
        {
            // Same construction as NamingAttributes, exposed through the lookup interface; the
            // fallback is the default naming attribute as it stood when this getter ran.
            get { return new NamingAttributesHelper(connectionParameters[GenericLDAPParameters.DefaultNamingAttribute].Value, connectionParameters[GenericLDAPParameters.NamingAttributes]); }
        }

        public INamingContextsConfig NamingContexts
        {
            // Unlike NamingAttributes, the same instance is returned each time, so items and their
            // IsChecked changes stay linked to the naming-contexts entry.
            get { return ncHelper; }
        }

        public IConnectionParameterCollection ConnectionParameters
        {
            get { return connectionParameters; }
        }


        /// <summary>
        /// Case-insensitive dictionary from object type to naming attribute, mirrored into one
        /// connection parameter. Every mutating member changes the in-memory dictionary and then
        /// rewrites the whole parameter string, while read-only members touch only the dictionary.
        /// </summary>
        private class NamingAttributesHelper : IDictionary<string, string>, INamingAttributeLookuper
        {
            private readonly string defaultNamingAttribute;
            private readonly IConnectionParameter namingAttributesConnectionParameter;
            /// <summary>
            /// OrdinalIgnoreCase makes 'User' and 'user' the same key, both for lookups and for
            /// duplicate detection while parsing.
            /// </summary>
            private readonly Dictionary<string, string> namingAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public NamingAttributesHelper(string defaultNamingAttribute, IConnectionParameter namingAttributesConnectionParameter)
            {
                this.defaultNamingAttribute = defaultNamingAttribute;
                this.namingAttributesConnectionParameter = namingAttributesConnectionParameter;
                InitializeDictionary();
            }

            public void Add(string key, string value)
            {
                // Dictionary.Add throws on a key already present, with case ignored, and in that
                // case the parameter is not rewritten.
                namingAttributes.Add(key, value);
                RefreshConnectionParameter();
            }

            public bool Remove(string key)
            {
                // The parameter is rewritten even when the key was absent, which still normalizes
                // its text, e.g. ';a;b;c' becomes 'a;b'.
                bool result = namingAttributes.Remove(key);
                RefreshConnectionParameter();
                return result;
            }

            public bool ContainsKey(string key)
            {
                return namingAttributes.ContainsKey(key);
            }

            public ICollection<string> Keys
            {
                get { return namingAttributes.Keys; }
            }

            public ICollection<string> Values
            {
                get { return namingAttributes.Values; }
            }

            public bool TryGetValue(string key, out string value)
            {
                return namingAttributes.TryGetValue(key, out value);
            }

            public string this[string key]
            {
                get
                {
                    return namingAttributes[key];
                }
                set
                {
                    // The setter adds or replaces without throwing, unlike Add; the getter throws
                    // KeyNotFoundException for an unknown key.
                    namingAttributes[key] = value;
                    RefreshConnectionParameter();
                }
            }

            void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
            {
                ((ICollection<KeyValuePair<string, string>>)namingAttributes).Add(item);
                RefreshConnectionParameter();
            }

            bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
            {
                bool result = ((ICollection<KeyValuePair<string, string>>)namingAttributes).Remove(item);
                RefreshConnectionParameter();
                return result;
            }

            public void Clear()
            {
                // Afterwards the parameter is an empty string, since String.Join over an empty
                // array returns ''.
                namingAttributes.Clear();
                RefreshConnectionParameter();
            }

            bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
            {
                return ((ICollection<KeyValuePair<string, string>>)namingAttributes).Contains(item);
            }

            void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
            {
                ((ICollection<KeyValuePair<string, string>>)namingAttributes).CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return namingAttributes.Count; }
            }

            bool ICollection<KeyValuePair<string, string>>.IsReadOnly
            {
                get { return ((ICollection<KeyValuePair<string, string>>)namingAttributes).IsReadOnly; }
            }

            public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return namingAttributes.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return namingAttributes.GetEnumerator();
            }

            /// <summary>
            /// Looks up the object type case-insensitively and falls back to the default naming
            /// attribute. With default 'uid' and entries {group: cn}, 'Group' yields 'cn' and
            /// 'person' yields 'uid', both returning true. An entry whose value is empty gives
            /// false without falling back, and so does a missing entry when the default is empty.
            /// </summary>
            public bool TryGetNamingAttributeForObjectType(string objectType, out string value)
            {
                if (!namingAttributes.TryGetValue(objectType, out value))
                {
                    value = defaultNamingAttribute;
                }

                return !String.IsNullOrEmpty(value);
            }

            private void RefreshConnectionParameter()
            {
                // Writes the pairs as key;value;key;value in dictionary enumeration order. For
                // {user: uid, group: cn} the array has 4 slots and the result is
                // 'user;uid;group;cn'.
                string[] namingAttributeTokens = new string[namingAttributes.Count*2];
                
                int i = 0;
                foreach (KeyValuePair<String, String> keyValuePair in namingAttributes)
                {
                    namingAttributeTokens[i++] = keyValuePair.Key;
                    namingAttributeTokens[i++] = keyValuePair.Value;
                }
                namingAttributesConnectionParameter.Value = String.Join(";", namingAttributeTokens);
            }

            private void InitializeDictionary()
            {
                // Leading semicolons are trimmed, then tokens are taken two at a time as key and
                // value. An empty value splits into one empty token, so the loop never runs and
                // the dictionary stays empty. With an odd token count the last token is dropped,
                // e.g. 'a;b;c' gives {a: b}. A key repeated in any case makes Add throw, so the
                // constructor fails.
                string[] namingAttributeTokens = namingAttributesConnectionParameter.Value.TrimStart(";".ToCharArray()).Split(';');
                for (int i = 1; i < namingAttributeTokens.Length; i += 2)
                {
                    namingAttributes.Add(namingAttributeTokens[i - 1], namingAttributeTokens[i]);
                }
            }
        }

        /// <summary>
        /// List of naming contexts kept in step with an XML string parameter. Items created by the
        /// factory methods or read from XML hold a reference to this helper, so changing IsChecked
        /// on an item rewrites the XML.
        /// </summary>
        private class NamingContextsHelper : INamingContextsConfig
        {
            private readonly IConnectionParameter namingContextsConnectionParameter;
            private readonly CollectionHolder collectionHolder;

            public NamingContextsHelper(IConnectionParameter namingContextsConnectionParameter)
            {
                this.namingContextsConnectionParameter = namingContextsConnectionParameter;
                // A null or empty value means no saved contexts; anything else is handed to
                // XmlTools to build the CollectionHolder.
                collectionHolder = String.IsNullOrEmpty(namingContextsConnectionParameter.Value)
                                       ? new CollectionHolder()
                                       : XmlTools.CreateFromXmlString<CollectionHolder>(namingContextsConnectionParameter.Value);
                // Items read from XML are created without a parent, and this loop links them so
                // their IsChecked setter can rewrite the parameter. The foreach casts each item,
                // so any other implementation in the collection would throw InvalidCastException
                // here.
                foreach (NamingContextConfigurationImpl c in collectionHolder.Collection) c.Parent = this;
            }

            /// <summary>
            /// Only creates the item, which is not in the list until it is passed to Add; it is
            /// marked as not manually added and takes the given checked state.
            /// </summary>
            public INamingContextConfiguration CreateDefaultNamingContext(string dn, bool isChecked)
            {
                return new NamingContextConfigurationImpl(this, dn, false, isChecked);
            }

            public INamingContextConfiguration CreateManuallyAddedNamingContext(string dn)
            {
                // Manually added contexts always start checked.
                return new NamingContextConfigurationImpl(this, dn, true, true);
            }

            /// <summary>
            /// IsChecked changes made later on an item are written back only for items of the
            /// nested implementation, because those call RefreshConnectionParameter themselves.
            /// </summary>
            public void Add(INamingContextConfiguration item)
            {
                collectionHolder.Collection.Add(item);
                RefreshConnectionParameter();
            }

            public void Clear()
            {
                collectionHolder.Collection.Clear();
                RefreshConnectionParameter();
            }

            public bool Contains(INamingContextConfiguration item)
            {
                // List.Contains uses the items' Equals; the nested implementation does not
                // override it, so for its items this is a reference check.
                return collectionHolder.Collection.Contains(item);
            }

            public void CopyTo(INamingContextConfiguration[] array, int arrayIndex)
            {
                collectionHolder.Collection.CopyTo(array, arrayIndex);
            }

            public int Count
            {
                get { return collectionHolder.Collection.Count; }
            }

            public bool IsReadOnly
            {
                get { return collectionHolder.Collection.IsReadOnly; }
            }

            public bool Remove(INamingContextConfiguration item)
            {
                // Unlike the naming-attributes helper, the parameter is rewritten only when an
                // item was actually removed.
                if (collectionHolder.Collection.Remove(item))
                {
                    RefreshConnectionParameter();
                    return true;
                }

                return false;
            }

            public IEnumerator<INamingContextConfiguration> GetEnumerator()
            {
                return collectionHolder.Collection.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return collectionHolder.Collection.GetEnumerator();
            }

            private void RefreshConnectionParameter()
            {
                // Serializes the whole holder through WriteXml each time, so the parameter
                // reflects the full current list after every change.
                namingContextsConnectionParameter.Value = XmlTools.GetXmlRepresentation(collectionHolder);
            }

            /// <summary>
            /// Wraps the list so it can be read from and written to XML through IXmlSerializable.
            /// </summary>
            private class CollectionHolder : IXmlSerializable
            {
                private readonly ICollection<INamingContextConfiguration> internalCollection = new List<INamingContextConfiguration>();
                
                public ICollection<INamingContextConfiguration> Collection
                {
                    get { return internalCollection; }
                }

                public System.Xml.Schema.XmlSchema GetSchema()
                {
                    return null;
                }

                public void ReadXml(System.Xml.XmlReader reader)
                {
                    // Walks every node to the end of the input. Only namingContext elements add
                    // items; the namingContexts wrapper is passed over and all other nodes are
                    // ignored.
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                            {
                                switch (reader.Name)
                                {
                                    case "namingContexts":
                                        break;
                                    case "namingContext":
                                        // Missing attributes fall back to an empty dn, not
                                        // manually added, and checked, so <namingContext
                                        // dn='o=x'/> yields a checked, non-manual item.
                                        // ReadContentAsBoolean accepts XML boolean text such as
                                        // 'true' or '1' and throws on anything else.
                                        string dn = String.Empty;
                                        if (reader.MoveToAttribute("dn"))
                                        {
                                            dn = reader.ReadContentAsString();
                                        }

                                        bool isManuallyAdded = false;
                                        if (reader.MoveToAttribute("isManuallyAdded"))
                                        {
                                            isManuallyAdded = reader.ReadContentAsBoolean();
                                        }

                                        bool isChecked = true;
                                        if (reader.MoveToAttribute("isChecked"))
                                        {
                                            isChecked = reader.ReadContentAsBoolean();
                                        }

                                        // Uses the parentless constructor; the
                                        // NamingContextsHelper constructor sets Parent afterwards.
                                        internalCollection.Add(new NamingContextConfigurationImpl(dn, isManuallyAdded, isChecked));
                                        break;
                                }

                                break;
                            }
                        }
                    }
                }

                public void WriteXml(System.Xml.XmlWriter writer)
                {
                    // Writes <namingContexts> with one <namingContext> child per item carrying dn,
                    // isManuallyAdded and isChecked, the same names ReadXml looks for. XmlConvert
                    // writes the booleans as 'true' or 'false'.
                    writer.WriteStartElement("namingContexts");

                    foreach (INamingContextConfiguration naConfiguration in internalCollection)
                    {
                        writer.WriteStartElement("namingContext");
                        writer.WriteAttributeString("dn", naConfiguration.Dn);
                        writer.WriteAttributeString("isManuallyAdded", XmlConvert.ToString(naConfiguration.IsManuallyAdded));
                        writer.WriteAttributeString("isChecked", XmlConvert.ToString(naConfiguration.IsChecked));
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
            }

            private class NamingContextConfigurationImpl : INamingContextConfiguration
            {
                /// <summary>
                /// Not readonly, because items read from XML get their parent after construction
                /// through the Parent setter.
                /// </summary>
                private NamingContextsHelper parent;
                private readonly string dn;
                private readonly bool isManuallyAdded;
                private bool isChecked;

                public NamingContextConfigurationImpl(NamingContextsHelper parent, string dn, bool isManuallyAdded, bool isChecked)
                {
                    this.parent = parent;
                    this.dn = dn;
                    this.isManuallyAdded = isManuallyAdded;
                    this.isChecked = isChecked;
                }

                public NamingContextConfigurationImpl(string dn, bool isManuallyAdded, bool isChecked)
                {
                    this.dn = dn;
                    this.isManuallyAdded = isManuallyAdded;
                    this.isChecked = isChecked;
                }

                public NamingContextsHelper Parent
                {
                    get { return parent; }
                    set { parent = value; }
                }

                public string Dn
                {
                    get { return dn; }
                }

                public bool IsManuallyAdded
                {
                    get { return isManuallyAdded; }
                }

                public bool IsChecked
                {
                    get { return isChecked; }
                    set
                    {
                        // Only a real change rewrites the parameter, so setting the same value
                        // does no work. The rewrite goes through parent, so Parent must be set
                        // before IsChecked is changed.
                        if (isChecked != value)
                        {
                            isChecked = value;
                            parent.RefreshConnectionParameter();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys under which each setting is stored in the connection parameter collection; the
        /// constructor and the properties use only these names.
        /// </summary>
        public static class GenericLDAPParameters
        {
            public const string Server = "server";
            public const string Port = "port";
            public const string User = "user";
            public const string Password = "password";
            public const string UseServiceAccount = "use-service-account";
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
            public const string NamingContexts = "naming-contexts";

            public const string UserAccountClassName = "passSyncObjectType";
            public const string PwdAttrName = "passSyncAttribute";
            public const string PwdAttrType = "pwdAttrType";
        }

        /// <summary>
        /// Defaults added by the constructor for missing keys. Booleans go through XmlConvert,
        /// giving lowercase 'true' or 'false', which bool.Parse reads back. The port default of 389
        /// is the standard LDAP port.
        /// </summary>
        private static string serverDefault = string.Empty;
        private static string portDefault = XmlConvert.ToString(389);
        private static string userDefault = string.Empty;
        private static string passwordDefault = string.Empty;
        /// <summary>
        /// Service account use and the 'secure' option default to true; the other flags default to
        /// false.
        /// </summary>
        private static string useServiceAccountDefault = XmlConvert.ToString(true);
        private static string anonymousDefault = XmlConvert.ToString(false);
        private static string delegationDefault = XmlConvert.ToString(false);
        private static string fastBindDefault = XmlConvert.ToString(false);
        private static string readonlyServerDefault = XmlConvert.ToString(false);
        private static string secureSocketsLayerDefault = XmlConvert.ToString(false);
        private static string serverBindDefault = XmlConvert.ToString(false);
        private static string secureDefault = XmlConvert.ToString(true);
        private static string sealingDefault = XmlConvert.ToString(false);
        private static string signingDefault = XmlConvert.ToString(false);
        /// <summary>
        /// Used by TryGetNamingAttributeForObjectType when an object type has no entry of its own.
        /// </summary>
        private static string defaultNamingAttributeDefault = "uid";
        /// <summary>
        /// Empty text parses to an empty naming-attributes dictionary and to an empty
        /// naming-contexts list respectively.
        /// </summary>
        private static string namingAttributesDefault = string.Empty;
        private static string namingContextsDefault = string.Empty;

        private static string userAccountClassNameDefault = string.Empty;
        private static string pwdAttrNameDefault = string.Empty;
        /// <summary>
        /// Stored as the enum name, which PwdAttrType parses back with Enum.Parse.
        /// </summary>
        private static string pwdAttrTypeDefault = QcAttributeType.String.ToString();
    }
}
