/*
 * Presents a flat connection-parameter collection as typed settings for an LDAP directory
 * instance. The constructor writes a default into the shared collection for each missing setting,
 * so the getters can later index by name without a presence check. Values are stored as strings
 * and parsed on every read. Per-object-type scope filters live in the same collection, under names
 * built from a marker prefix plus the type. A lazily built dictionary maps each type back to a
 * live wrapper over its parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.AdsiHelpers;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    public class AdamConnectionInfoHelper
    {
        /// <summary>
        /// Keeps a reference to the parameter rather than a copy of its value, so reading or
        /// writing FilterValue goes straight to the connection collection.
        /// </summary>
        public class LdapFilterQueryParameter
        {
            private IConnectionParameter _parameter;

            public string FilterValue
            {
                get { return _parameter.Value; }
                set { _parameter.Value = value; }
            }

            public LdapFilterQueryParameter(IConnectionParameter par)
            {
                _parameter = par;
            }
        }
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

            /// <summary>
            /// Scope filter parameters are recognized by this prefix, and the object type is
            /// whatever follows it: "scope-ldap-filter_user" belongs to type "user".
            /// </summary>
            public const string ScopeLdapFilterMarker = "scope-ldap-filter_";
            public const string ScopeLdapFilterFormat = ScopeLdapFilterMarker + "{0}";
        }
        readonly IConnectionParameterCollection connectionParameters;

        static string serverDefault = string.Empty;
        /// <summary>
        /// XmlConvert produces invariant text, giving "389" here and lower-case "true"/"false" for
        /// the booleans below.
        /// </summary>
        static string portDefault = XmlConvert.ToString(389);
        static string userDefault = string.Empty;
        static string passwordDefault = string.Empty;
        static string signEncryptLDAPDefault = XmlConvert.ToString(true);
        static string enableSSLDefault = XmlConvert.ToString(false);
        static string enableSertificateRevocationListCheckingDefault = XmlConvert.ToString(false);
        static string useServiceAccountDefault = XmlConvert.ToString(true);

        /// <summary>
        /// The collection passed in is changed in place: each of the eight named settings it lacks
        /// is added with its default, and values already present are kept even when empty.
        /// </summary>
        public AdamConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
            this.connectionParameters = connectionParameters;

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
                // Only the password is added through the overload with a third argument, set to
                // true, and the collection decides what that argument does.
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

        public int Port
        {
            // int.Parse throws FormatException if the stored text is not a whole number, for
            // example an empty port.
            get { return int.Parse(connectionParameters[ADAMParameters.Port].Value); }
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

        public bool SignEncryptLDAP
        {
            // bool.Parse ignores case, so both the lower-case defaults and the "True"/"False"
            // written by the setters parse; any other text throws FormatException.
            get { return bool.Parse(connectionParameters[ADAMParameters.SignEncryptLDAP].Value); }
            set { connectionParameters[ADAMParameters.SignEncryptLDAP].Value = value.ToString(); }
        }

        public bool EnableSSL
        {
            get { return bool.Parse(connectionParameters[ADAMParameters.EnableSSL].Value); }
            set { connectionParameters[ADAMParameters.EnableSSL].Value = value.ToString(); }
        }

        public bool EnableSertificateRevocationListChecking
        {
            get { return bool.Parse(connectionParameters[ADAMParameters.EnableSertificateRevocationListChecking].Value); }
            set { connectionParameters[ADAMParameters.EnableSertificateRevocationListChecking].Value = value.ToString(); }
        }

        public bool UseServiceAccount
        {
            get { return bool.Parse(connectionParameters[ADAMParameters.UseServiceAccount].Value); }
            set { connectionParameters[ADAMParameters.UseServiceAccount].Value = value.ToString(); }
        }

        /// <summary>
        /// Built on first read from every parameter whose name starts with the marker, keyed by the
        /// text after the marker. ToDictionary throws if two parameters yield the same key. Changes
        /// made directly through ConnectionParameters are not seen until AddScopeLdapObjectFilter
        /// or RemoveScopeLdapObjectFilter resets the cache.
        /// </summary>
        public Dictionary<string, LdapFilterQueryParameter> ScopeLdapObjectFilters
        {
            get
            {
                if (scopeLdapObjectFiltersCache == null)
                {
                    scopeLdapObjectFiltersCache = GetScopeLdapFilterParams().ToDictionary(
                                par => GetObjectTypeFromFormattedParameter(par.Name),
                                par => new LdapFilterQueryParameter(par));
                }

                return scopeLdapObjectFiltersCache;
            }
        }

        /// <summary>
        /// Creates or overwrites the parameter for the type. For example, ("user", "(cn=a*)") sets
        /// "scope-ldap-filter_user" to "(cn=a*)". It then drops the cache so the next read of
        /// ScopeLdapObjectFilters rebuilds it.
        /// </summary>
        public void AddScopeLdapObjectFilter(string objectType, string filterValue)
        {
            var parName = GetFormattedScopeObject(objectType);

            if (!connectionParameters.Contains(parName))
            {
                connectionParameters.Add(parName, filterValue);
            }
            else
            {
                connectionParameters[parName].Value = filterValue;
            }

            scopeLdapObjectFiltersCache = null;
        }

        /// <summary>
        /// Dropping the cache here keeps the removed type out of the next ScopeLdapObjectFilters
        /// read.
        /// </summary>
        public void RemoveScopeLdapObjectFilter(string objectType)
        {
            connectionParameters.Remove(GetFormattedScopeObject(objectType));

            scopeLdapObjectFiltersCache = null;
        }


        private string GetFormattedScopeObject(string objectType)
        {
            return string.Format(ADAMParameters.ScopeLdapFilterFormat, objectType);
        }

        private string GetObjectTypeFromFormattedParameter(string parameter)
        {
            // Strips the 18-character marker, which makes this the inverse of
            // GetFormattedScopeObject for names that begin with the marker.
            return parameter.Substring(ADAMParameters.ScopeLdapFilterMarker.Length);
        }

        Dictionary<string, LdapFilterQueryParameter> scopeLdapObjectFiltersCache;

        private IEnumerable<IConnectionParameter> GetScopeLdapFilterParams()
        {
            return connectionParameters.Where(par => par.Name.StartsWith(ADAMParameters.ScopeLdapFilterMarker));
        }


        /// <summary>
        /// Exposes the same collection the constructor filled, including any defaults it added.
        /// </summary>
        public IConnectionParameterCollection ConnectionParameters
        {
            get { return connectionParameters; }
        }
    }
}
