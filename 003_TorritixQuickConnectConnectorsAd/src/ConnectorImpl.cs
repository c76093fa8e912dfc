/*
 * Connects to a directory instance over LDAP and supplies the base connector with bindings,
 * filters and per-type strategies. Connect first clears any earlier state, turns the connection
 * parameters into a single BindingInfo and binds to RootDSE. It then loads the container-class
 * configuration and lists the naming partitions. Every read, write and default binding returns
 * that same BindingInfo. IsConnected and CheckConnection test only the RootDSE entry.
 */
using System;
using System.DirectoryServices;
using Interop.ActiveDs;

using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.AdsiHelpers.Extensions;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies;
using Torritix.QuickConnect.Connectors.AdConnectorBase.MoveObjectStrategies;
using Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies;
using IObjectCreationStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies.IObjectCreationStrategy;
using IMoveObjectStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies.IMoveObjectStrategy;
using NamingContexts = Torritix.QuickConnect.Connectors.AdsiConnector.NamingContexts;
using INamingContexts = Torritix.QuickConnect.Connectors.AdsiConnector.INamingContexts;
using ResolveObjectReferenceStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.ResolveObjectReferenceStrategy;
using Torritix.QuickConnect.AdsiHelpers.Schema;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    public class ConnectorImpl : AdConnectorBaseImpl
    {
        private BindingInfo bindingInfo = null;
        private DirectoryEntry connection = null;
        /// <summary>
        /// Readonly and refilled on each connection; Disconnect empties it instead of replacing it.
        /// </summary>
        private readonly NamingContexts partitions = new NamingContexts();

        /// <summary>
        /// Set by Connect and not cleared by Disconnect; GetBrowseFilter reads it.
        /// </summary>
        ConnectorConfig configuration;

        AdamConnectionInfoHelper connectionInfo;
       
        public ConnectorImpl()
        {
        }

        /// <summary>
        /// Raise exception if the connection is closed.
        /// </summary>
        protected override void CheckConnection()
        {
            if(connection == null)
            {
                throw new ApplicationException(ErrorStrings.NotConnected);
            }
        }
        
        /// <summary>
        /// Get naming contexts.
        /// </summary>
        protected override INamingContexts NamingContexts
        {
            get { return partitions; }
        }

        protected override BindingInfo GetReadOnlyBinding(string dn)
        {
            return bindingInfo;
        }

        protected override BindingInfo GetReadWriteBinding(string dn)
        {
            return bindingInfo;
        }

        protected override BindingInfo GetDefaultBinding()
        {
            return bindingInfo;
        }

        /// <summary>
        /// Enumerates defined connection partitions.
        /// </summary>
        void InternalInitialization()
        {
            // Loads into the RootDSE property cache only the two attributes read below.
            DirectoryEntryExtensions.RefreshCacheSafely(connection, new[] { "namingContexts", AdConstants.LDAP_UNIVERSAL_PROPERTIES.schemaNamingContext });

            var objSearchRootDSE = (Interop.ActiveDs.IADs)connection.GetNativeObject();

            // GetEx: Get gives a lone naming context as a plain string, not as an array.
            object[] ObjNamingContexts = (object[])objSearchRootDSE.GetEx("namingContexts");

            // Naming contexts are compared with this DN case-insensitively, so the schema
            // partition is never added as a root.
            var schemaDN = (string)connection.Properties[AdConstants.LDAP_UNIVERSAL_PROPERTIES.schemaNamingContext].Value;

            foreach (string dn in ObjNamingContexts)
            {
                // Cut schema partition from the list.
                if (dn.Equals(schemaDN, StringComparison.OrdinalIgnoreCase)) continue;
                
                // Each partition entry is disposed once RootDirectoryEntryAsContainerEntry has
                // built the container entry from it.
                using (var cde = AdsiUtility.CreateDirectoryEntry(bindingInfo, dn))
                {
                    partitions.Add(RootDirectoryEntryAsContainerEntry(cde));
                }
            }
        }

        /// <summary>
        /// Starts from the well-known filter for the type, or the base filter if none is mapped. It
        /// then ANDs in any non-empty scope filter for that type, so "user" with scope
        /// "(department=Sales)" gives (&amp;(base filter)(department=Sales)). While connectionInfo
        /// is null, only the first filter applies.
        /// </summary>
        protected override LdapFilter GetFilterForObjectType(string objectType)
        {
            LdapFilter filter;
            if (!WellKnownAdamFilters.Map.TryGetValue(objectType, out filter))
            {
                filter = base.GetFilterForObjectType(objectType);
            }

            if (connectionInfo != null && connectionInfo.ScopeLdapObjectFilters.ContainsKey(objectType))
            {
                var query = connectionInfo.ScopeLdapObjectFilters[objectType].FilterValue;

                if (!string.IsNullOrEmpty(query))
                {
                    var customFilter = LdapFilter.Parse(query);
                    filter = LdapFilter.CreateComposite(LdapFilterOperator.And, filter, customFilter);
                }
            }

            return filter;
        }

        /// <summary>
        /// Uses the well-known naming attribute when the type is mapped, and otherwise the base
        /// class choice.
        /// </summary>
        protected override string GetNamingAttributeForObjectType(string objectType)
        {
            string namingAttribute;

            if(!WellKnownNamingAttributes.Map.TryGetValue(objectType, out namingAttribute))
            {
                namingAttribute = base.GetNamingAttributeForObjectType(objectType);
            }

            return namingAttribute;
        }

        protected override  IObjectCreationStrategy GetObjectCreationStrategy(string objectType)
        {
            // Case-insensitive match: user and inetOrgPerson both get the user creation strategy
            // with native operations. Every other type gets the common strategy that maps the
            // name-clash error.
            if (String.Compare(objectType, AdConstants.ObjectClasses.User, StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(objectType, AdConstants.ObjectClasses.InetOrgPerson, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return new AdamUserCreationStrategy(new CreationStrategyNativeOperations());
            }

            return new AdamCommonObjectCreationStrategy();
        }

        protected override IMoveObjectStrategy GetMoveObjectStrategy()
        {
            return new AdamMoveObjectStrategy();
        }

        protected override IObjectModificationStrategy GetObjectModificationStrategy(string objectType)
        {
                IObjectModificationStrategy strategy = null;

                // Only user gets the password-aware modification strategy; inetOrgPerson, unlike
                // in creation, falls through to the base strategy.
                if (String.Compare(objectType, AdConstants.ObjectClasses.User, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    strategy = new AdamUserObjectModificationStrategy();
                }
                else
                {
                    strategy = base.GetObjectModificationStrategy(objectType);
                }
            
            return strategy;
        }

        /// <summary>
        /// Builds one objectCategory equality test per configured container class and joins them
        /// with OR. The seven built-in classes give
        /// (|(objectCategory=domainDNS)...(objectCategory=organization)). It needs configuration to
        /// have been loaded by Connect.
        /// </summary>
        protected override LdapFilter GetBrowseFilter()
        {
            var array = new LdapFilter[configuration.ContainerClasses.Count];

            int j = 0;
            foreach (var cls in configuration.ContainerClasses)
            {
                array[j++] = LdapFilter.CreateComparison(AdConstants.LDAP_UNIVERSAL_PROPERTIES.objectCategory, LdapFilterOperator.EqualTo, cls);
            }

            return LdapFilter.CreateComposite(LdapFilterOperator.Or, array);
        }


        #region Connection

        public override void Connect(IConnectionParameterCollection connectionParameters)
        {
            // Resets any earlier session first, so a reconnect never keeps the previous RootDSE
            // entry or partitions.
            Disconnect();

            try
            {
                // Creating the helper also writes defaults into the caller's collection.
                connectionInfo = new AdamConnectionInfoHelper(connectionParameters);

                bindingInfo = new BindingInfo();
                bindingInfo.ProviderPrefix = "LDAP:";
                // Server and port are joined as "host:port", for example "dc1:389" with the
                // default port.
                bindingInfo.ServerName = string.Format("{0}:{1}", connectionInfo.Server, connectionInfo.Port.ToString());
                if (connectionInfo.UseServiceAccount)
                {
                    // With the service account option, null credentials are passed instead of the
                    // configured user and password.
                    bindingInfo.UserFullName = null;
                    bindingInfo.UserPassword = null;
                }
                else
                {
                    bindingInfo.UserFullName = connectionInfo.User;
                    bindingInfo.UserPassword = connectionInfo.Password;
                }

                // Secure and ServerBind are always set. SSL adds Encryption, and signing adds
                // Signing and Sealing, so with both enabled all five flags are present.
                var options = AuthenticationTypes.Secure | AuthenticationTypes.ServerBind;

                if (connectionInfo.EnableSSL)
                {
                    options |= AuthenticationTypes.Encryption;
                }

                if (connectionInfo.SignEncryptLDAP)
                {
                    options |= AuthenticationTypes.Signing | AuthenticationTypes.Sealing;
                }
                bindingInfo.Options = (int)options;

                // This RootDSE entry is what IsConnected and CheckConnection test.
                connection = AdsiUtility.CreateDirectoryEntry(bindingInfo, "RootDSE");

                configuration = ConnectorConfig.ReadFromFile();
                

                InternalInitialization();
            }
            catch (Exception ex)
            {
                // Any failure undoes the partial connection and is rethrown as
                // ApplicationException carrying only the original message. This includes a missing
                // config file and a parse error in the port or a flag.
                Disconnect();
                throw new ApplicationException(String.Format(ErrorStrings.ADAMInstanceFailed, ex.Message));
            }
        }

        public override bool IsConnected()
        {
            return (connection != null);
        }

        public override void Disconnect()
        {
            // base.Disconnect runs before the local state is cleared; calling this while not
            // connected only clears fields that are already empty.
            base.Disconnect();
            if (connection != null)
                connection.Dispose();
            connection = null;
            connectionInfo = null;
            bindingInfo = null;
            partitions.Clear();
        }

        #endregion

        protected override ResolveObjectReferenceStrategy GetResolveObjectReferenceStrategy()
        {
            // Reference resolution uses the AsqSearch strategy with the base class's page size.
            return new AsqSearchResolveObjectReferenceStrategy(SearchPageSize);
        }
    }
}
