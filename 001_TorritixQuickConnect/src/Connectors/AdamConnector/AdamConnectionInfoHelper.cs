/*
 * Wraps a connection-parameter collection as typed ADAM connection settings, each stored as a
 * string under a fixed key from ADAMParameters. The constructor first seeds any missing key with a
 * default, so the typed properties can read and parse it afterwards. Getters parse on every read
 * and setters write straight back, so the collection stays the only store. Per-object-type LDAP
 * scope filters live in the same collection under keys built from ScopeLdapFilterFormat.
 * ScopeLdapObjectFilters exposes them as a lazily built dictionary keyed by object type, and the
 * add and remove methods discard it so the next read rebuilds it.
 */
using System;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    public class AdamConnectionInfoHelper
    {
        /// <summary>
        /// The helper keeps no copy, so every read and write goes to this collection and other
        /// holders of the same collection see the changes.
        /// </summary>
        private readonly IConnectionParameterCollection connectionParameters;
        private static string serverDefault = String.Empty;
        /// <summary>
        /// Defaults are kept as text because the collection holds strings; XmlConvert yields "389"
        /// here and lowercase "true"/"false" for the flags below.
        /// </summary>
        private static string portDefault = XmlConvert.ToString(389);
        private static string userDefault = String.Empty;
        private static string passwordDefault = String.Empty;
        private static string signEncryptLDAPDefault = XmlConvert.ToString(true);
        private static string enableSSLDefault = XmlConvert.ToString(false);
        private static string enableSertificateRevocationListCheckingDefault = XmlConvert.ToString(false);
        private static string useServiceAccountDefault = XmlConvert.ToString(true);

        /// <summary>
        /// Only keys not yet present are added, so building a second helper over a collection that
        /// already holds values leaves them unchanged. The password default goes through the
        /// three-argument Add overload, unlike the other keys.
        /// </summary>
        public AdamConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
            this.connectionParameters = connectionParameters;

            // Add default parameters if they don't exist
            if (!connectionParameters.Contains(ADAMParameters.Server))
            {
                connectionParameters.Add(ADAMParameters.Server, serverDefault);
            }

            if (!connectionParameters.Contains(ADAMParameters.Port))
            {
                connectionParameters.Add(ADAMParameters.Port, portDefault);
            }

            if (!connectionParameters.Contains(ADAMParameters.User))
            {
                connectionParameters.Add(ADAMParameters.User, userDefault);
            }

            if (!connectionParameters.Contains(ADAMParameters.Password))
            {
                connectionParameters.Add(ADAMParameters.Password, passwordDefault, true);
            }

            if (!connectionParameters.Contains(ADAMParameters.SignEncryptLDAP))
            {
                connectionParameters.Add(ADAMParameters.SignEncryptLDAP, signEncryptLDAPDefault);
            }

            if (!connectionParameters.Contains(ADAMParameters.EnableSSL))
            {
                connectionParameters.Add(ADAMParameters.EnableSSL, enableSSLDefault);
            }

            if (!connectionParameters.Contains(ADAMParameters.EnableSertificateRevocationListChecking))
            {
                connectionParameters.Add(ADAMParameters.EnableSertificateRevocationListChecking, enableSertificateRevocationListCheckingDefault);
            }

            if (!connectionParameters.Contains(ADAMParameters.UseServiceAccount))
            {
                connectionParameters.Add(ADAMParameters.UseServiceAccount, useServiceAccountDefault);
            }
        }

        public string Server 
        {
            get { return connectionParameters[ADAMParameters.Server].Value; }
            set { connectionParameters[ADAMParameters.Server].Value = value; }
        }

        /// <summary>
        /// The value is parsed on each read, so a stored value that is not an integer makes the
        /// getter throw; the seeded default is "389".
        /// </summary>
        public int Port
        {
            get { return Int32.Parse(connectionParameters[ADAMParameters.Port].Value); }
            set { connectionParameters[ADAMParameters.Port].Value = value.ToString(); }
        }

        public string User
        {
            get { return connectionParameters[ADAMParameters.User].Value; }
            set { connectionParameters[ADAMParameters.User].Value = value; }
        }

        public string Password
        {
            get { return connectionParameters[ADAMParameters.Password].Value; }
            set { connectionParameters[ADAMParameters.Password].Value = value; }
        }

        /// <summary>
        /// The setters store bool.ToString(), which gives "True"/"False", while the defaults are
        /// lowercase; Boolean.Parse ignores case, so both forms read back.
        /// </summary>
        public bool SignEncryptLDAP
        {
            get { return Boolean.Parse(connectionParameters[ADAMParameters.SignEncryptLDAP].Value); }
            set { connectionParameters[ADAMParameters.SignEncryptLDAP].Value = value.ToString(); }
        }

        public bool EnableSSL
        {
            get { return Boolean.Parse(connectionParameters[ADAMParameters.EnableSSL].Value); }
            set { connectionParameters[ADAMParameters.EnableSSL].Value = value.ToString(); }
        }

        public bool EnableSertificateRevocationListChecking
        {
            get { return Boolean.Parse(connectionParameters[ADAMParameters.EnableSertificateRevocationListChecking].Value); }
            set { connectionParameters[ADAMParameters.EnableSertificateRevocationListChecking].Value = value.ToString(); }
        }

        public bool UseServiceAccount
        {
            get { return Boolean.Parse(connectionParameters[ADAMParameters.UseServiceAccount].Value); }
            set { connectionParameters[ADAMParameters.UseServiceAccount].Value = value.ToString(); }
        }

        /// <summary>
        /// Null means stale. The dictionary is built on the first read of ScopeLdapObjectFilters
        /// and reset by AddScopeLdapObjectFilter and RemoveScopeLdapObjectFilter.
        /// </summary>
        private Dictionary<string, LdapFilterQueryParameter> scopeLdapObjectFiltersCache;
        public Dictionary<string, LdapFilterQueryParameter> ScopeLdapObjectFilters
        {
            get
            {
                if (scopeLdapObjectFiltersCache == null)
                {
                    // Each parameter whose name starts with the marker becomes one entry;
                    // "scope-ldap-filter_user", for example, gives key "user" with a wrapper over
                    // that parameter.
                    scopeLdapObjectFiltersCache = GetScopeLdapFilterParams()
                        .ToDictionary(par => GetObjectTypeFromFormattedParameter(par.Name),
                                      par => new LdapFilterQueryParameter(par)
                                      );
                }

                return scopeLdapObjectFiltersCache;
            }
        }

        /// <summary>
        /// It holds the parameter itself rather than its value, so setting FilterValue writes
        /// straight into the collection without touching the cache.
        /// </summary>
        public class LdapFilterQueryParameter
        {
            public string FilterValue
            {
                get { return _parameter.Value; }
                set { _parameter.Value = value; }
            }

            private IConnectionParameter _parameter;

            public LdapFilterQueryParameter(IConnectionParameter par)
            {
                _parameter = par;
            }
        }

        /// <summary>
        /// Creates the key if it is absent and otherwise overwrites its value, so two calls for one
        /// object type leave a single entry holding the last value. Clearing the cache makes the
        /// next ScopeLdapObjectFilters read include the change.
        /// </summary>
        public void AddScopeLdapObjectFilter(string objectType, string filterValue)
        {
            string formattedParameter = GetFormattedScopeObject(objectType);
            if (!connectionParameters.Contains(formattedParameter))
            {
                connectionParameters.Add(formattedParameter, filterValue);
            }
            else
            {
                connectionParameters[formattedParameter].Value = filterValue;
            }

            scopeLdapObjectFiltersCache = null;
        }

        public void RemoveScopeLdapObjectFilter(string objectType)
        {
            connectionParameters.Remove(GetFormattedScopeObject(objectType));
            scopeLdapObjectFiltersCache = null;
        }

        /// <summary>
        /// Inverse of GetObjectTypeFromFormattedParameter: "group" becomes
        /// "scope-ldap-filter_group".
        /// </summary>
        private string GetFormattedScopeObject(string objectType)
        {
            return String.Format(ADAMParameters.ScopeLdapFilterFormat, objectType);
        }

        /// <summary>
        /// Strips the prefix by length only; callers pass names already filtered by StartsWith in
        /// GetScopeLdapFilterParams.
        /// </summary>
        private string GetObjectTypeFromFormattedParameter(string parameter)
        {
            return parameter.Substring(ADAMParameters.ScopeLdapFilterMarker.Length);
        }

        private IEnumerable<IConnectionParameter> GetScopeLdapFilterParams()
        {
            return connectionParameters.Where(par => par.Name.StartsWith(ADAMParameters.ScopeLdapFilterMarker));
        }

        public IConnectionParameterCollection ConnectionParameters
        {
            get { return connectionParameters; }
        }

        /// <summary>
        /// ScopeLdapFilterFormat is ScopeLdapFilterMarker followed by {0}, which is what lets the
        /// prefix strip recover the object type.
        /// </summary>
        public static class ADAMParameters
        {
            public const string Server = "server";
            public const string Port = "port";
            public const string User = "user";
            public const string Password = "password";
            public const string SignEncryptLDAP = "sign-encrypt-ldap";
            public const string EnableSSL = "enable-ssl";
            public const string EnableSertificateRevocationListChecking = "enable-sert-revoc-check";
            public const string UseServiceAccount = "use-service-account";
            public const string ScopeLdapFilterMarker = "scope-ldap-filter_";
            public const string ScopeLdapFilterFormat = "scope-ldap-filter_{0}";
        }
    }
}
