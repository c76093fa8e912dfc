/*
 * Gives typed access to the Active Directory connection settings, which are stored as named string
 * values in a shared parameter collection. The constructor fills in a default for every fixed
 * setting that is missing, so the property getters can index the collection without checking
 * first. Per-object-type scope LDAP filters are stored as extra parameters whose names carry a
 * common prefix. Those filters are exposed through a lazily built dictionary that
 * AddScopeLdapObjectFilter and RemoveScopeLdapObjectFilter invalidate.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Xml;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    /// <summary>
    /// Wraps one connection parameter, so setting FilterValue writes straight through to the
    /// underlying collection rather than to a copy held here.
    /// </summary>
    public class LdapFilterQueryParameter
    {
        IConnectionParameter _parameter;

        public string FilterValue
        {
            get { return _parameter.Value; }
            set { _parameter.Value = value; }
        }

        public LdapFilterQueryParameter(IConnectionParameter par) { _parameter = par; }
    }

    public class AdConnectionInfoHelper
    {
        private readonly IConnectionParameterCollection connectionParameters;

        private static string domainDnsNameDefault = string.Empty;
        private static string domainControllerDefault = string.Empty;
        private static string forestDefault = string.Empty;
        private static string bindOptionsDefault = AdBindOptions.Domain.ToString();
        private static string userDefault = string.Empty;
        private static string passwordDefault = string.Empty;
        private static string useServiceAccountDefault = XmlConvert.ToString(true);
        private static string sslOptionsDefault = SSLOptions.None.ToString();
        /// <summary>
        /// Used as the default for both the scope filter and the default scope filter; it matches
        /// every object.
        /// </summary>
        private static string scopeLdapFilterDefault = "(objectClass=*)";

        public static class AdParameters
        {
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
            /// Prefix of the per-type filter names; "scope-ldap-filter" and
            /// "default-scope-ldap-filter" do not start with it because the underscore is missing,
            /// so they never appear in ScopeLdapObjectFilters.
            /// </summary>
            public const string ScopeLdapFilterMarker = "scope-ldap-filter_";
            public const string ScopeLdapFilterFormat = ScopeLdapFilterMarker + "{0}";
        }
        /// <summary>
        /// Mutates the collection it is given: after construction every fixed key exists, and
        /// values already present are left untouched.
        /// </summary>
        public AdConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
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
            if (!connectionParameters.Contains(AdParameters.DefaultScopeLdapFilter))
                connectionParameters.Add(AdParameters.DefaultScopeLdapFilter, scopeLdapFilterDefault);
        }

        public string DomainDnsName
        {
            get { return connectionParameters[AdParameters.DomainDnsName].Value; }
            set { connectionParameters[AdParameters.DomainDnsName].Value = value; }
        }

        public string DomainController
        {
            get { return connectionParameters[AdParameters.DomainController].Value; }
            set { connectionParameters[AdParameters.DomainController].Value = value; }
        }

        public string Forest
        {
            get { return connectionParameters[AdParameters.Forest].Value; }
            set { connectionParameters[AdParameters.Forest].Value = value; }
        }

        public AdBindOptions BindOptions
        {
            // Enum.Parse is case-sensitive here and throws if the stored text is not a member name
            // or number of AdBindOptions.
            get { return (AdBindOptions)Enum.Parse(typeof(AdBindOptions), connectionParameters[AdParameters.BindOptions].Value); }
            set { connectionParameters[AdParameters.BindOptions].Value = value.ToString(); }
        }

        public String User
        {
            get { return connectionParameters[AdParameters.User].Value; }
            set { connectionParameters[AdParameters.User].Value = value; }
        }

        public String Password
        {
            get { return connectionParameters[AdParameters.Password].Value; }
            set { connectionParameters[AdParameters.Password].Value = value; }
        }

        public Boolean UseServiceAccount
        {
            // The default is written as "true" and the setter writes "True"; Boolean.Parse accepts
            // both, but any other text throws FormatException.
            get { return Boolean.Parse(connectionParameters[AdParameters.UseServiceAccount].Value); }
            set { connectionParameters[AdParameters.UseServiceAccount].Value = value.ToString(); }
        }

        public SSLOptions SSLUsage
        {
            get { return (SSLOptions) Enum.Parse(typeof (SSLOptions), connectionParameters[AdParameters.SSLOptions].Value); } 
            set { connectionParameters[AdParameters.SSLOptions].Value = value.ToString(); }
        }

        public string DefaultScopeLdapObjectFilter
        {
            get {
                return connectionParameters[AdParameters.DefaultScopeLdapFilter].Value; }
            set { connectionParameters[AdParameters.DefaultScopeLdapFilter].Value = value; }
        }

        /// <summary>
        /// Built on first read and reset to null by the add and remove methods below; changes made
        /// directly through ConnectionParameters do not reset it, so the dictionary can go stale.
        /// </summary>
        Dictionary<string, LdapFilterQueryParameter> scopeLdapObjectFiltersCache;

        public Dictionary<string, LdapFilterQueryParameter> ScopeLdapObjectFilters
        {
            get
            {
                if (scopeLdapObjectFiltersCache == null)
                {
                    // Keys are the object types with the prefix stripped; ToDictionary throws if
                    // two parameter names map to the same key.
                    scopeLdapObjectFiltersCache = GetScopeLdapFilterParams().ToDictionary(
                        par => GetObjectTypeFromFormattedParameter(par.Name),
                        par => new LdapFilterQueryParameter(par)
                        );
                }

                return scopeLdapObjectFiltersCache;
            }
        }

        public void AddScopeLdapObjectFilter(string objectType, string filterValue)
        {
            // For example, object type "user" becomes the parameter name "scope-ldap-filter_user".
            var paramname = GetFormattedScopeObject(objectType);
            if (!connectionParameters.Contains(paramname))
                connectionParameters.Add(paramname, filterValue);
            else
                connectionParameters[paramname].Value = filterValue;
            // Dropping the cache makes the next ScopeLdapObjectFilters read rebuild it, including
            // the new or changed filter.
            scopeLdapObjectFiltersCache = null;

        }
        public void RemoveScopeLdapObjectFilter(string objectType)
        {
            connectionParameters.Remove(GetFormattedScopeObject(objectType));
            scopeLdapObjectFiltersCache = null;
        }

        private string GetFormattedScopeObject(string objectType)
        {
            return string.Format(AdParameters.ScopeLdapFilterFormat, objectType);
        }
        private string GetObjectTypeFromFormattedParameter(string parameter)
        {
            // Cuts off the 18-character prefix, so "scope-ldap-filter_user" gives "user"; it
            // assumes the name starts with the marker, which GetScopeLdapFilterParams ensures.
            return parameter.Substring(AdParameters.ScopeLdapFilterMarker.Length);
        }

        private IEnumerable<IConnectionParameter> GetScopeLdapFilterParams()
        {
            return from par in connectionParameters
                   where par.Name.StartsWith(AdParameters.ScopeLdapFilterMarker)
                   select par;
        }

        public IConnectionParameterCollection ConnectionParameters
        {
            get { return this.connectionParameters; }
        }
    }
}
