/*
 * Wraps a connection parameter collection in typed accessors for an Active Directory connection.
 * The constructor fills each missing key with a default, and each property then reads or writes
 * the string stored under its key, converting enums and booleans by name. Per-object-type scope
 * filters are extra parameters named with a marker prefix plus the type name.
 * ScopeLdapObjectFilters gathers them into a cached dictionary keyed by type, and the add and
 * remove methods edit the collection and clear that cache.
 */
namespace Torritix.QuickConnect.Connectors.AdConnector {
    using System.Collections.Generic;
    using System.Linq;
    using UnifiedConnectorModel;

    /// <summary>
    /// Stored in the collection by member name through ToString and read back with a parse, so
    /// renaming a member makes saved values with the old name fail to parse.
    /// </summary>
    public enum AdBindOptions {
        Domain,
        DomainController,
        Forest
    }

    public enum SSLOptions {
        None,
        Use,
        Preferred
    }

    public class AdConnectionInfoHelper {
        private readonly IConnectionParameterCollection connectionParameters;
        private static string domainDnsNameDefault = string.Empty;
        private static string domainControllerDefault = string.Empty;
        private static string forestDefault = string.Empty;
        private static string bindOptionsDefault = AdBindOptions.Domain.ToString();
        private static string userDefault = string.Empty;
        private static string passwordDefault = string.Empty;
        /// <summary>
        /// XmlConvert writes lower-case "true", which bool.Parse in UseServiceAccount accepts, so a
        /// fresh collection reads as using the service account.
        /// </summary>
        private static string useServiceAccountDefault = System.Xml.XmlConvert.ToString(true);
        private static string sslOptionsDefault = SSLOptions.None.ToString();
        /// <summary>
        /// An LDAP presence test on objectClass, so by default the scope covers every object.
        /// </summary>
        private static string scopeLdapFilterDefault = "(objectClass=*)";
        /// <summary>
        /// Null means stale; ScopeLdapObjectFilters rebuilds it on the next read.
        /// </summary>
        private Dictionary<string, LdapFilterQueryParameter> scopeLdapObjectFiltersCache = null;

        /// <summary>
        /// Only absent keys are added, so existing values survive, and afterwards every property
        /// indexer below finds an entry for its key.
        /// </summary>
        public AdConnectionInfoHelper(IConnectionParameterCollection connectionParameters) {
            this.connectionParameters = connectionParameters;
            if (!connectionParameters.Contains(AdParameters.DomainDnsName))
                connectionParameters.Add(AdParameters.DomainDnsName, domainDnsNameDefault);

            if (!connectionParameters.Contains(AdParameters.DomainController))
                connectionParameters.Add(AdParameters.DomainController, domainControllerDefault);

            if (!connectionParameters.Contains(AdParameters.Forest))
                connectionParameters.Add(AdParameters.Forest, forestDefault);

            if (!connectionParameters.Contains(AdParameters.BindOptions))
                connectionParameters.Add(AdParameters.BindOptions, bindOptionsDefault);

            if (!connectionParameters.Contains(AdParameters.User))
                connectionParameters.Add(AdParameters.User, userDefault);

            if (!connectionParameters.Contains(AdParameters.Password))
                connectionParameters.Add(AdParameters.Password, passwordDefault, true);

            if (!connectionParameters.Contains(AdParameters.UseServiceAccount))
                connectionParameters.Add(AdParameters.UseServiceAccount, useServiceAccountDefault);

            if (!connectionParameters.Contains(AdParameters.SSLOptions))
                connectionParameters.Add(AdParameters.SSLOptions, sslOptionsDefault);

            if (!connectionParameters.Contains(AdParameters.ScopeLdapFilter))
                connectionParameters.Add(AdParameters.ScopeLdapFilter, scopeLdapFilterDefault);

            // Both scope filter keys start with the same match-all filter but change
            // independently.
            if (!connectionParameters.Contains(AdParameters.DefaultScopeLdapFilter))
                connectionParameters.Add(AdParameters.DefaultScopeLdapFilter, scopeLdapFilterDefault);
        }

        public static class AdParameters {
            public const string DomainDnsName = "domainDnsName";
            public const string DomainController = "domainController";
            public const string Forest = "forest";
            public const string BindOptions = "bindOptions";
            public const string User = "user";
            public const string Password = "password";
            public const string UseServiceAccount = "use-service-account";
            public const string SSLOptions = "ssl-options";
            public const string ScopeLdapFilter = "scope-ldap-filter";
            public const string DefaultScopeLdapFilter = "default-scope-ldap-filter";
            /// <summary>
            /// Prefix of per-type filter keys; the trailing underscore keeps the plain
            /// scope-ldap-filter key from being taken for a type filter. With the format,
            /// objectType user gives scope-ldap-filter_user.
            /// </summary>
            public const string ScopeLdapFilterMarker = "scope-ldap-filter_";
            public const string ScopeLdapFilterFormat = "scope-ldap-filter_{0}";
        }

        public string DomainDnsName {
            get { return this.connectionParameters[AdParameters.DomainDnsName].Value; }
            set { this.connectionParameters[AdParameters.DomainDnsName].Value = value; }
        }

        public string DomainController {
            get { return this.connectionParameters[AdParameters.DomainController].Value; }
            set { this.connectionParameters[AdParameters.DomainController].Value = value; }
        }

        public string Forest {
            get { return this.connectionParameters[AdParameters.Forest].Value; }
            set { this.connectionParameters[AdParameters.Forest].Value = value; }
        }

        public AdBindOptions BindOptions {
            get {
                // Enum.Parse is case-sensitive here and throws for an empty or unknown name, so
                // the stored text must match a member exactly.
                return (AdBindOptions)AdBindOptions.Parse(typeof(AdBindOptions), this.connectionParameters[AdParameters.BindOptions].Value);
            }

            set { this.connectionParameters[AdParameters.BindOptions].Value = value.ToString(); }
        }

        public string User {
            get { return this.connectionParameters[AdParameters.User].Value; }
            set { this.connectionParameters[AdParameters.User].Value = value; }
        }

        public string Password {
            get { return this.connectionParameters[AdParameters.Password].Value; }
            set { this.connectionParameters[AdParameters.Password].Value = value; }
        }

        public bool UseServiceAccount {
            // The setter writes True or False via ToString, while the default is lower-case true;
            // bool.Parse ignores case, so both forms read back.
            get { return bool.Parse(this.connectionParameters[AdParameters.UseServiceAccount].Value); }
            set { this.connectionParameters[AdParameters.UseServiceAccount].Value = value.ToString(); }
        }

        public SSLOptions SSLUsage {
            get { return (SSLOptions)SSLOptions.Parse(typeof(SSLOptions), this.connectionParameters[AdParameters.SSLOptions].Value); }
            set { this.connectionParameters[AdParameters.SSLOptions].Value = value.ToString(); }
        }

        public string DefaultScopeLdapObjectFilter {
            get { return this.connectionParameters[AdParameters.DefaultScopeLdapFilter].Value; }
            set { this.connectionParameters[AdParameters.DefaultScopeLdapFilter].Value = value; }
        }

        /// <summary>
        /// Built from each parameter whose name starts with the marker, keyed by the name with the
        /// marker cut off, so scope-ldap-filter_user becomes user. Values wrap the live parameter
        /// objects, so setting FilterValue changes the collection directly. The dictionary is
        /// rebuilt only after the add or remove method clears the cache; parameters added to the
        /// collection by other means stay unseen until then.
        /// </summary>
        public Dictionary<string, LdapFilterQueryParameter> ScopeLdapObjectFilters {
            get {
                if (this.scopeLdapObjectFiltersCache == null) {
                    this.scopeLdapObjectFiltersCache = 
                        this.GetScopeLdapFilterParams().ToDictionary(
                            par => this.GetObjectTypeFromFormattedParameter(par.Name),
                            par => new LdapFilterQueryParameter(par)
                    );
                }

                return this.scopeLdapObjectFiltersCache;
            }
        }

        /// <summary>
        /// Adds the type's filter key, or overwrites its value if present, so calling twice for one
        /// type keeps a single entry.
        /// </summary>
        public void AddScopeLdapObjectFilter(string objectType, string filterValue) {
            var formattedScopeObject = GetFormattedScopeObject(objectType);
            if (!this.connectionParameters.Contains(formattedScopeObject)) {
                this.connectionParameters.Add(formattedScopeObject, filterValue);
            } else {
                this.connectionParameters[formattedScopeObject].Value = filterValue;
            }

            this.scopeLdapObjectFiltersCache = null;
        }

        public void RemoveScopeLdapObjectFilter(string objectType) {
            this.connectionParameters.Remove(this.GetFormattedScopeObject(objectType));
            this.scopeLdapObjectFiltersCache = null;
        }

        private string GetFormattedScopeObject(string objectType) {
            return string.Format(AdParameters.ScopeLdapFilterFormat, objectType);
        }

        /// <summary>
        /// Assumes the name starts with the marker, as every name from GetScopeLdapFilterParams
        /// does, and cuts exactly that prefix length.
        /// </summary>
        private string GetObjectTypeFromFormattedParameter(string parameter) {
            return parameter.Substring(AdParameters.ScopeLdapFilterMarker.Length);
        }

        private IEnumerable<IConnectionParameter> GetScopeLdapFilterParams() {
            return from par in this.connectionParameters
                   where par.Name.StartsWith(AdParameters.ScopeLdapFilterMarker)
                   select par;
        }

        /// <summary>
        /// Returns the same collection the helper writes to, not a copy.
        /// </summary>
        public IConnectionParameterCollection ConnectionParameters { get { return this.connectionParameters; } }
    }
}
