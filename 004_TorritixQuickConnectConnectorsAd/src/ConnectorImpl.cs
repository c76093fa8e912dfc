/*
 * Connects to an Active Directory domain controller, domain or whole forest, and supplies the LDAP
 * bindings, naming contexts, filters and object strategies that the shared directory connector
 * base uses for import, export and browsing. Connect parses the parameters, reloads the
 * configuration file and builds one of three nested connection types. Every binding or
 * naming-context request then passes CheckConnection and is forwarded to that object until
 * Disconnect disposes it. Imported entries go through a per-server customization step before they
 * are returned. The same class stores, lists and deletes service connection points under a fixed
 * container in each naming context, encoding their fields as "name:value" keywords plus a bare
 * protocol GUID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.DirectoryServices.ActiveDirectory;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using NLog;
using Interop.ActiveDs;

using Torritix.QuickConnect.Connectors.AdConnector.Properties;
using Torritix.QuickConnect.Connectors.AdConnector.PasswordHashManager;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies;
using NamingContexts = Torritix.QuickConnect.Connectors.AdsiConnector.NamingContexts;
using INamingContexts = Torritix.QuickConnect.Connectors.AdsiConnector.INamingContexts;
using ResolveObjectReferenceStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.ResolveObjectReferenceStrategy;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel;

using Torritix.QuickConnect.AdsiHelpers;
// the well-known filters and naming attributes of the directory: one copy, 008's, built into this assembly too
using Torritix.QuickConnect.Connectors.ArsConnector;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    public class ConnectorImpl : AdConnectorBaseImpl, IConnectionPointSupport
    {
        /// <summary>
        /// Splits a stored keyword at its first colon: the name is everything before it, and the
        /// value is the rest, which must be at least one character. For example "SITE:A" gives name
        /// "SITE" and value "A". A bare GUID keyword, or "SITE:" with nothing after the colon, does
        /// not match and is skipped by ReadKeywordValues.
        /// </summary>
        static private Regex keywordRegex = new Regex(@"(?'name'[^:]+):(?'value'.+)$");
        /// <summary>
        /// Plain LDAP port, and also the fallback port when SSL is only preferred.
        /// </summary>
        const int ldapPort = 389;
        /// <summary>
        /// LDAP-over-SSL port, tried first whenever SSLUsage is anything but None.
        /// </summary>
        const int ldapSSLPort = 636;
        static private readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by MakeKeyword and MakeConnectionAndBinding; in the latter it joins a server name
        /// and a port, so "dc01" and 636 become "dc01:636".
        /// </summary>
        private const string keywordPattern = "{0}:{1}";

        /// <summary>
        /// Null while disconnected. CheckConnection treats null as not connected, and Disconnect
        /// disposes the object and resets the field to null.
        /// </summary>
        private AdConnection adConnection;
        /// <summary>
        /// Loaded by Connect and not cleared by Disconnect, so the strategies and GetAttributes
        /// keep using the file that was read last.
        /// </summary>
        private ConnectorConfig configuration;
        /// <summary>
        /// Parsed connection parameters. The nested connection classes read credentials, SSL mode
        /// and server, domain or forest names from it while they are being constructed.
        /// </summary>
        private AdConnectionInfoHelper connectionInfo;
        /// <summary>
        /// Built on the first GetUpdateObjectReferenceStrategy call and reset by Disconnect, so the
        /// next connection reads the schema again.
        /// </summary>
        private LinkAttributesManager linkAttributesManager;
        #region Inner Classes
        /// <summary>
        /// Base for the three binding modes. Each derived constructor locates a server, connects
        /// through MakeConnectionAndBinding and fills its naming contexts; after that it answers
        /// binding requests from cached results. Dispose releases the DirectoryEntry objects the
        /// mode holds open.
        /// </summary>
        abstract class AdConnection : IDisposable
        {
            public AdConnection(ConnectorImpl connectorImpl)
            {
                ConnectorImpl = connectorImpl;
            }

            public ConnectorImpl ConnectorImpl { get; private set; }

            /// <summary>
            /// Builds the per-connection binding template with the Secure and ServerBind flags and
            /// no server name. Callers must fill in ServerName before connecting.
            /// </summary>
            public BindingInfo MakeBindingInfoStub()
            {
                var bindingInfo = new BindingInfo();
                bindingInfo.ProviderPrefix = "LDAP:";
                bindingInfo.Options = (int)(AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);
                // With the service account, null credentials make ADSI and DirectoryContext bind
                // as the process's own identity; otherwise the configured user and password are
                // used.
                if (ConnectorImpl.connectionInfo.UseServiceAccount)
                {
                    bindingInfo.UserFullName = null;
                    bindingInfo.UserPassword = null;
                }
                else
                {
                    bindingInfo.UserFullName = ConnectorImpl.connectionInfo.User;
                    bindingInfo.UserPassword = ConnectorImpl.connectionInfo.Password;
                }
                return bindingInfo;
            }

            /// <summary>
            /// Copies the stub, appends a port to its server name and proves the connection by
            /// reading the root entry's native GUID, then returns the open entry with the binding
            /// that worked. With SSLUsage None only port 389 is tried. With Preferred, a failure on
            /// 636 is retried once on 389, and an error there propagates. With Use, a failure on
            /// 636 is replaced by the SSLNotAvailable error.
            /// </summary>
            public Tuple<DirectoryEntry, BindingInfo> MakeConnectionAndBinding(BindingInfo bindingInfoStub)
            {
                log.Debug("{");
                try
                {
                    Tuple<DirectoryEntry, BindingInfo> result = null;
                    // The copy leaves the caller's stub with its bare server name, which the
                    // fallback path needs to build the 389 address.
                    var bindingInfo = new BindingInfo(bindingInfoStub);
                    // Test connection
                    var ldapPort = ((ConnectorImpl.connectionInfo.SSLUsage == SSLOptions.None) ? ConnectorImpl.ldapPort : ConnectorImpl.ldapSSLPort);
                    try
                    {
                        bindingInfo.ServerName = string.Format(ConnectorImpl.keywordPattern, bindingInfoStub.ServerName, ldapPort.ToString());
                        var de = AdsiUtility.CreateDirectoryEntry(bindingInfo, string.Empty);
                        // The read makes a round trip to the server, so a wrong port or bad
                        // credentials fail here, inside the try, and not on later use.
                        var testRead = de.GetNativeGuid();
                        result = Tuple.Create<DirectoryEntry, BindingInfo>(de, bindingInfo);
                    }
                    catch (Exception)
                    {
                        // Preferred: retry on plain LDAP port 389; if that also fails, the
                        // exception leaves this method.
                        if (ConnectorImpl.connectionInfo.SSLUsage == SSLOptions.Preferred)
                        {
                            bindingInfo.ServerName = string.Format(ConnectorImpl.keywordPattern, bindingInfoStub.ServerName, ConnectorImpl.ldapPort.ToString());
                            var de = AdsiUtility.CreateDirectoryEntry(bindingInfo, string.Empty);
                            var testRead = de.GetNativeGuid();
                            result = Tuple.Create<DirectoryEntry, BindingInfo>(de, bindingInfo); 
                        }
                        else
                        {
                            if (ConnectorImpl.connectionInfo.SSLUsage == SSLOptions.Use)
                            {
                                // Connect to DC and SSL port was unsucсessful - throw nice user error
                                throw new ApplicationException(ErrorStrings.SSLNotAvailable);
                            }
                            else
                            {
                                // Connect to DC and port 389 was unsucсessful - throw exception with ADSI message
                                throw;
                            }
                        }
                    }

                    log.Debug("MakeConnectionAndBinding(): dc={0}", bindingInfo.ServerName);
                    return result;
                }
                finally 
                {
                    log.Debug("}");
                }
            }

            public abstract BindingInfo GetReadOnlyBinding(string dn);

            public abstract BindingInfo GetReadWriteBinding(string dn);

            public abstract BindingInfo GetDefaultBinding();

            public abstract NamingContexts NamingContexts { get; }

            public abstract void Dispose();
        }

        /// <summary>
        /// Binds to the single domain controller named in the connection info. Its root entry
        /// becomes the only naming context, and every dn gets the same binding.
        /// </summary>
        class DcModeConnection : AdConnection
        {
            public DcModeConnection(ConnectorImpl connectorImpl)
                : base (connectorImpl)
            {
                log.Debug("{");
                try
                {
                    var bindingInfoStub = MakeBindingInfoStub();
                    bindingInfoStub.ServerName = ConnectorImpl.connectionInfo.DomainController;
                    var cache = MakeConnectionAndBinding(bindingInfoStub);
                    try
                    {
                        // If turning the root entry into a naming context fails, the open entry is
                        // disposed before rethrowing, because no field owns it yet.
                        namingContexts.Add(ConnectorImpl.RootDirectoryEntryAsContainerEntry(cache.Item1));
                        this.bindingInfo = cache.Item2;
                        this.cachedConnection = cache.Item1;
                    }
                    catch
                    {
                        cache.Item1.Dispose();
                        throw;
                    }
                }
                finally
                {
                    log.Debug("}");
                }
            }

            /// <summary>
            /// The dn is ignored: one server serves every read, write and default request.
            /// </summary>
            public override BindingInfo GetReadOnlyBinding(string dn) { return this.bindingInfo; }

            public override BindingInfo GetReadWriteBinding(string dn) { return this.bindingInfo; }

            public override BindingInfo GetDefaultBinding() { return this.bindingInfo; }

            public override NamingContexts NamingContexts
            {
                get { return namingContexts; }
            }

            public override void Dispose()
            {
                if (cachedConnection != null) cachedConnection.Dispose();
                cachedConnection = null;
            }

            private BindingInfo bindingInfo;
            private NamingContexts namingContexts = new NamingContexts();
            private DirectoryEntry cachedConnection;
        }

        /// <summary>
        /// Works like DcModeConnection, except the server is a domain controller located for the
        /// configured domain DNS name, using the same credentials as the bind.
        /// </summary>
        class DomainModeConnection : AdConnection
        {
            public DomainModeConnection(ConnectorImpl connectorImpl)
                : base(connectorImpl)
            {
                log.Debug("{");
                try
                {
                    var bindingInfoStub = MakeBindingInfoStub();
                    var context = new DirectoryContext(DirectoryContextType.Domain, ConnectorImpl.connectionInfo.DomainDnsName, bindingInfoStub.UserFullName, bindingInfoStub.UserPassword);
                    // Only the controller's name is kept. The DomainController object is disposed
                    // at once, and the bind goes to that name.
                    using (var domainController = DomainController.FindOne(context)) bindingInfoStub.ServerName = domainController.Name;
                    var cache = MakeConnectionAndBinding(bindingInfoStub);
                    try
                    {
                        namingContexts.Add(ConnectorImpl.RootDirectoryEntryAsContainerEntry(cache.Item1));
                        this.bindingInfo = cache.Item2;
                        cachedConnection = cache.Item1;
                    }
                    catch
                    {
                        cache.Item1.Dispose();
                        throw;
                    }
                }
                finally
                {
                    log.Debug("}");
                }
            }

            public override BindingInfo GetReadOnlyBinding(string dn) { return this.bindingInfo; }

            public override BindingInfo GetReadWriteBinding(string dn) { return this.bindingInfo; }

            public override BindingInfo GetDefaultBinding() { return this.bindingInfo; }

            public override NamingContexts NamingContexts
            {
                get { return namingContexts; }
            }

            public override void Dispose()
            {
                if (cachedConnection != null) cachedConnection.Dispose();
                cachedConnection = null;
            }

            private BindingInfo bindingInfo;
            private NamingContexts namingContexts = new NamingContexts();
            private DirectoryEntry cachedConnection;
        }

        /// <summary>
        /// Spans a whole forest. The default binding goes to a root-domain controller, each domain
        /// becomes a naming context, and a binding for a domain is opened only when a dn in that
        /// domain is first requested.
        /// </summary>
        class ForestModeConnection : AdConnection
        {
            public ForestModeConnection(ConnectorImpl connectorImpl)
                : base(connectorImpl)
            {
                log.Debug("{");
                try
                {
                    var bindingInfoStub = MakeBindingInfoStub();
                    var context = new DirectoryContext(DirectoryContextType.Forest, ConnectorImpl.connectionInfo.Forest, bindingInfoStub.UserFullName, bindingInfoStub.UserPassword);
                    using (var forest = Forest.GetForest(context))
                    {
                        // The default connection targets a controller of the forest's root domain.
                        using (var domainController = forest.RootDomain.FindDomainController()) bindingInfoStub.ServerName = domainController.Name;

                        // Held open for the life of the connection: GetDefaultBinding returns its
                        // binding, and Dispose closes its entry.
                        defaultBindingInfo = MakeConnectionAndBinding(bindingInfoStub);
                        foreach (Domain d in forest.Domains)
                        {
                            // Each Domain from the collection is disposed once its name has been
                            // copied into the naming context.
                            using (d)
                            {
                                var namingContext = new ContainerEntry();
                                // The path comes from the domain's DNS name through
                                // AdUtils.BuildDomainDn; GetDomainBinding later turns this path
                                // back into a DNS name.
                                namingContext.Path = AdUtils.BuildDomainDn(d.Name);
                                namingContext.DisplayName = d.Name;
                                namingContext.ObjectType = "domainDNS";
                                // The Id is derived from Guid.Empty and the path. GetBinding keys
                                // its cache by this Id, so the Id must stay the same for a given
                                // domain.
                                namingContext.Id = Utils.MakeRootContainerEntryId(Guid.Empty, namingContext.Path);

                                namingContexts.Add(namingContext);
                            }
                        }
                    }
                }
                finally 
                {
                    log.Debug("}");
                }
            }

            /// <summary>
            /// Read-only and read-write requests share one cached binding per domain.
            /// </summary>
            public override BindingInfo GetReadOnlyBinding(string dn) { return GetBinding(dn); }

            public override BindingInfo GetReadWriteBinding(string dn) { return GetBinding(dn); }

            public override BindingInfo GetDefaultBinding()
            {
                return defaultBindingInfo.Item2;
            }

            public override NamingContexts NamingContexts
            {
                get { return namingContexts; }
            }

            public override void Dispose()
            {
                if (defaultBindingInfo != null)
                {
                    defaultBindingInfo.Item1.Dispose();
                    defaultBindingInfo = null;
                }
                // Closes every per-domain entry opened by GetBinding.
                foreach (var binding in bindings)
                {
                    binding.Value.Item1.Dispose();
                }
            }

            /// <summary>
            /// Finds a domain controller for the domain whose DNS name AdParser derives from the
            /// naming context's path, then connects to it under the same SSL rules as the default
            /// binding.
            /// </summary>
            private Tuple<DirectoryEntry, BindingInfo> GetDomainBinding(ContainerEntry ce)
            {
                // make an adsi stub for connection info with DC name
                var bindingInfo = MakeBindingInfoStub();
                var context = new DirectoryContext(DirectoryContextType.Domain, AdParser.GetDomainDnsNameS(ce.Path), bindingInfo.UserFullName, bindingInfo.UserPassword);
                using (var domainController = DomainController.FindOne(context)) bindingInfo.ServerName = domainController.Name;
                return MakeConnectionAndBinding(bindingInfo);
            }

            /// <summary>
            /// Maps a dn to the naming context that namingContexts reports as nearest and returns
            /// that domain's binding. The first request for a domain opens the binding, and the
            /// entry and binding are then cached under the context's Id. Returns null when no
            /// naming context is found. If locating or connecting fails, nothing is cached, so the
            /// next call tries again.
            /// </summary>
            private BindingInfo GetBinding(string dn)
            {
                BindingInfo result = null;
                var nearestNC = namingContexts.GetNearestNamingContext(dn);
                if(nearestNC!=null)
                {
                    Tuple<DirectoryEntry, BindingInfo> cacheEntry = null;
                    if (!bindings.TryGetValue(nearestNC.Id, out cacheEntry))
                    {
                        cacheEntry = GetDomainBinding(nearestNC);
                        bindings.Add(nearestNC.Id, cacheEntry);
                        log.Debug("New binding was made for dn={0}: namingContext.Id={1}, namingContext.Path={2}, dc={3}", dn, nearestNC.Id, nearestNC.Path, cacheEntry.Item2.ServerName);
                    }
                    result = cacheEntry.Item2;
                }
                return result;
            }

            /// <summary>
            /// Entry and binding for the root-domain controller chosen in the constructor.
            /// </summary>
            private Tuple<DirectoryEntry, BindingInfo> defaultBindingInfo;
            /// <summary>
            /// Per-domain cache keyed by naming-context Id and filled by GetBinding; each entry
            /// stays open until Dispose.
            /// </summary>
            private Dictionary<string, Tuple<DirectoryEntry, BindingInfo>> bindings = new Dictionary<string, Tuple<DirectoryEntry, BindingInfo>>();
            private NamingContexts namingContexts = new NamingContexts();
        }
        #endregion
        
        /// <summary>
        /// Guard for every binding and naming-context accessor. It fails with the NotConnected
        /// error when Connect has not succeeded or Disconnect has run.
        /// </summary>
        protected override void CheckConnection()
        {
            if(adConnection==null) throw new ApplicationException(ErrorStrings.NotConnected);
        }

        /// <summary>
        /// Checks the connection before exposing the mode's naming contexts, so the Count tests in
        /// the connection-point methods throw when the connector is disconnected.
        /// </summary>
        protected override INamingContexts NamingContexts { get{ CheckConnection();  return adConnection.NamingContexts;} }

        protected override BindingInfo GetReadOnlyBinding(string dn)
        {
            CheckConnection();
            return adConnection.GetReadOnlyBinding(dn);
        }

        protected override BindingInfo GetReadWriteBinding(string dn)
        {
            CheckConnection();
            return adConnection.GetReadWriteBinding(dn);
        }

        protected override BindingInfo GetDefaultBinding()
        {
            CheckConnection();
            return adConnection.GetDefaultBinding();
        }

        /// <summary>
        /// Wraps the base import stream lazily and applies a customization built for the server of
        /// each entry's binding. The customization holds caches tied to one server, so it is
        /// rebuilt whenever the server name changes, compared case-insensitively. The finally block
        /// runs when enumeration ends or the consumer disposes the enumerator early, and releases
        /// the last customization. If the base stream yields nothing, no customization is created.
        /// </summary>
        protected override IEnumerable<Tuple<SystemEntry, ContainerEntry, BindingInfo>> GetImportedObjectsWithContext(ImportContext context)
        {
            CaptureAgentImportCustomization customization = null;
            try
            {
                foreach(var entryWithContext in base.GetImportedObjectsWithContext(context))
                {
                    if (customization == null)
                    {
                        customization = new CaptureAgentImportCustomization(entryWithContext.Item3, configuration,
                            context.AttributesToLoad);
                    }
                    else if (!string.Equals(customization.BindingInfo.ServerName, entryWithContext.Item3.ServerName, StringComparison.OrdinalIgnoreCase))
                    {
                    // need to re-create customization, as there some caches in it 
                        var oldCustomization = customization;
                        // Cleared before Dispose so that, if Dispose throws, the finally block
                        // does not dispose the same object a second time.
                        customization = null;
                        oldCustomization.Dispose();
                        customization = new CaptureAgentImportCustomization(entryWithContext.Item3, configuration,
                            context.AttributesToLoad);
                    }

                    // Only the entry is transformed; the container and the binding pass through
                    // unchanged.
                    yield return
                        Tuple.Create(customization.Apply(entryWithContext.Item1), entryWithContext.Item2,
                            entryWithContext.Item3);
                }
            }
            finally
            {
                if (customization != null)
                {
                    customization.Dispose();
                }
            }
        }

        /// <summary>
        /// Applies the same customization to a single re-imported object, using a new customization
        /// built for that object's binding. A null base result is returned as it is.
        /// </summary>
        protected override Tuple<SystemEntry, BindingInfo> GetReimportedObjectWithContext(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            var baseResult = base.GetReimportedObjectWithContext(objectToReimport, attributesToLoad);
            if (baseResult != null)
            {
                return
                    Tuple.Create(
                        new CaptureAgentImportCustomization(baseResult.Item2, configuration, attributesToLoad).Apply(
                            baseResult.Item1), baseResult.Item2);
            }
            return baseResult;
        }

        /// <summary>
        /// Starts from the well-known filter for the object type, or from the base class filter
        /// when the type is not in the map. If a non-empty scope filter is configured for that
        /// type, it is ANDed in. For example, a scope filter "(department=Sales)" yields
        /// (&amp;(typeFilter)(department=Sales)). Before Connect, connectionInfo is null and only
        /// the unscoped filter is returned.
        /// </summary>
        protected override LdapFilter GetFilterForObjectType(string objectType)
        {
            LdapFilter filter;
            if(!WellKnownAdFilters.Map.TryGetValue(objectType, out filter))
            {
                filter=base.GetFilterForObjectType(objectType);
            }
            if(connectionInfo!=null && connectionInfo.ScopeLdapObjectFilters.ContainsKey(objectType))
            {
                var m = connectionInfo.ScopeLdapObjectFilters[objectType].FilterValue;
                if(!string.IsNullOrEmpty(m))
                {
                    var global = LdapFilter.Parse(m);
                    filter=LdapFilter.CreateComposite(LdapFilterOperator.And, new []{filter, global});
                }
            }
            return filter;
        }

        /// <summary>
        /// Uses the well-known naming attribute first and the base class default otherwise. The
        /// connection-point methods also use it to build service connection point DNs.
        /// </summary>
        protected override string GetNamingAttributeForObjectType(string objectType)
        {
            string namingAttribute;
            if(!WellKnownNamingAttributes.Map.TryGetValue(objectType, out namingAttribute))
            {
                namingAttribute=base.GetNamingAttributeForObjectType(objectType);
            }
            return namingAttribute;
        }

        /// <summary>
        /// User and inetOrgPerson, matched case-insensitively, get the user creation strategy,
        /// which takes the configuration; other types get the common one. Every strategy is then
        /// wrapped by the special-attributes export strategy.
        /// </summary>
        protected override Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies.IObjectCreationStrategy GetObjectCreationStrategy(string objectType)
        {
            Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies.IObjectCreationStrategy result = null;
            if(string.Equals(objectType, "user",StringComparison.OrdinalIgnoreCase)||string.Equals(objectType, "inetOrgPerson",StringComparison.OrdinalIgnoreCase))
            {
                result = new AdUserCreationStrategy(configuration);
            }
            else
            {
                result = new AdCommonObjectCreationStrategy();
            }
            return new ExportSpecialAttributesCreationStrategy(configuration, result); 
        }

        protected override Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies.IMoveObjectStrategy GetMoveObjectStrategy()
        {
            return new AdMoveObjectStrategy();
        }

        /// <summary>
        /// User and inetOrgPerson get the user modification strategy; other types keep the base
        /// class strategy. Either one is wrapped so special attributes are handled on export.
        /// </summary>
        protected override Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies.IObjectModificationStrategy GetObjectModificationStrategy(string objectType)
        {
            Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies.IObjectModificationStrategy result = null;
            if (string.Equals(objectType, "user", StringComparison.OrdinalIgnoreCase) || string.Equals(objectType, "inetOrgPerson", StringComparison.OrdinalIgnoreCase))
            {
                result = new AdUserObjectModificationStrategy(configuration);
            }
            else
            {
                result = base.GetObjectModificationStrategy(objectType);
            }
            return new ExportSpecialAttributesModificationStrategy(configuration, result); 
        }

        /// <summary>
        /// ORs together one objectCategory equality test per configured container class. For
        /// example, organizationalUnit and container give
        /// (|(objectCategory=organizationalUnit)(objectCategory=container)). The array is sized
        /// from Count before the loop fills it.
        /// </summary>
        protected override LdapFilter GetBrowseFilter()
        {
            var containerClassesFilter = new LdapFilter[configuration.ContainerClasses.Count];
            int i = 0;
            foreach (var s in configuration.ContainerClasses)
            {
                containerClassesFilter[i++] = LdapFilter.CreateComparison("objectCategory", LdapFilterOperator.Equal, s);
            }
            return LdapFilter.CreateComposite(LdapFilterOperator.Or, containerClassesFilter);
        }

        /// <summary>
        /// Drops any existing connection first, then parses the parameters, reloads the
        /// configuration file and constructs the connection mode, which binds to the directory at
        /// once. On any failure, such as an unreachable server or SSL being unavailable, it
        /// disconnects again, leaving adConnection and connectionInfo null, and rethrows with the
        /// ConnectionFailed message wrapping the original text.
        /// </summary>
        public override void Connect(IConnectionParameterCollection connectionParameters)
        {
            Disconnect();
            try
            {
                connectionInfo = new AdConnectionInfoHelper(connectionParameters);
                configuration = ConnectorConfig.ReadFromFile();
                switch (connectionInfo.BindOptions)
                {
                    case AdBindOptions.DomainController:
                        adConnection = new DcModeConnection(this);
                        break;
                    case AdBindOptions.Forest:
                        adConnection = new ForestModeConnection(this);
                        break;
                    // Any option other than DomainController or Forest is treated as domain mode.
                    default:// AdBindOptions.Domain
                        adConnection = new DomainModeConnection(this);
                        break;
                }
            }
            catch (Exception ex)
            {
                Disconnect();
                throw new ApplicationException(string.Format(ErrorStrings.ConnectionFailed, ex.Message));
            }
        }

        public override bool IsConnected()
        {
            return adConnection != null;
        }

        /// <summary>
        /// Base state is cleared first. The connection, connection info and link manager are reset,
        /// but the configuration is kept.
        /// </summary>
        public override void Disconnect()
        {
            base.Disconnect();
            if (adConnection != null) adConnection.Dispose();
            adConnection = null;
            connectionInfo = null;
            linkAttributesManager = null;
        }

        /// <summary>
        /// When password-hash handling is enabled, the user and inetOrgPerson schemas gain one
        /// extra single-valued string attribute whose name and display name come from the
        /// configuration. Concat is lazy, so the base attributes are enumerated only when the
        /// caller iterates. Connect must have loaded the configuration first.
        /// </summary>
        public override IEnumerable<Torritix.QuickConnect.UnifiedConnectorModel.AttributeSchemaDefinition> GetAttributes(string className)
        {
            var result = base.GetAttributes(className);
            if (configuration.PasswordHashManagerConfig.Enable)
            {
                if (string.Equals("user", className, StringComparison.OrdinalIgnoreCase)
                    || string.Equals("inetOrgPerson", className, StringComparison.OrdinalIgnoreCase))
                {
                    var pwdHashAttribute = configuration.PasswordHashManagerConfig.PwdHashAttribute;
                    var pwdHashAttributeDisplayName = configuration.PasswordHashManagerConfig.PwdHashAttributeDisplayName;
                    result = result.Concat(new[]{
                        new AttributeSchemaDefinition
                            {
                                DisplayName = pwdHashAttributeDisplayName,
                                IsObjectReference = false,
                                IsSingleValued = true,
                                Name = pwdHashAttribute,
                                Type = QcAttributeType.String
                            }});
                }
            }
            return result;
        }

        protected override DisplaySpecifiersStrategy GetDisplaySpeciferStrategy()
        {
            return new AdDisplaySpecifiersStrategy();
        }

        protected override ResolveObjectReferenceStrategy GetResolveObjectReferenceStrategy()
        {
            // References are resolved through this connector, searching with the base search page
            // size.
            return new AdAsqSearchAndReimportResolveObjectReferenceStrategy(this, base.SearchPageSize);
        }

        /// <summary>
        /// Reuses one LinkAttributesManager per connection. The first time, the schema is read
        /// through the default binding. If that read fails, the error is only logged, and the
        /// manager is kept without schema link attributes until Disconnect resets it. The returned
        /// strategy checks read-write bindings per dn through CheckReadWriteBinding.
        /// </summary>
        protected override Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.UpdateObjectReferenceStrategy GetUpdateObjectReferenceStrategy()
        {
            if (linkAttributesManager == null)
            {
                linkAttributesManager = new LinkAttributesManager();
                try
                {
                    var schemaReader = new AdSchemaReader(GetDefaultBinding());
                    linkAttributesManager.SetAttributes(schemaReader.GetLinkAttributes());
                }
                catch (Exception ex)
                {
                    log.DebugException("can't read link attributes from schema", ex);
                }
            }
            return new AdUpdateObjectReferenceAttributeStrategy(linkAttributesManager, (dn)=> { return CheckReadWriteBinding(dn); });
        }

        #region IConnectionPointSupport Members

        /// <summary>
        /// Lists service connection points for one protocol across every naming context. In each
        /// context whose fixed container exists, it searches one level down for entries whose
        /// keywords include the protocol GUID in braced form, then maps their name:value keywords
        /// onto a description. Any exception, including not being connected or a malformed GUID or
        /// date, is logged as a warning and yields an empty array, discarding results already
        /// gathered.
        /// </summary>
        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid)
        {
            log.Debug("{");
            try
            {
                CheckConnection();
                if(NamingContexts.Count == 0)
                {
                    return new IConnectionPointDescription[0];
                }
                var result = new List<IConnectionPointDescription>();
                foreach (var namingContext in adConnection.NamingContexts.GetAllNamingContexts())
                {
                    var path = namingContext.Path;
                    // Connection points live under this fixed container below each naming
                    // context's root, e.g. "cn=QuickConnect,cn=Torritix
                    // Software,cn=System,dc=corp,dc=example". Save and delete build the same path,
                    // so all three methods must stay in step.
                    var containerDN = AdParser.BuildDnS("cn=QuickConnect,cn=Torritix Software,cn=System", path);
                    // In forest mode this opens or reuses the binding to a controller of that
                    // context's own domain.
                    var bindingInfo = GetReadOnlyBinding(path);
                    if (AdsiUtility.DirectoryEntryExists(bindingInfo, containerDN))
                    {
                        using (var containerDE=AdsiUtility.CreateDirectoryEntry(bindingInfo, containerDN))
                        {
                            // Matches the bare braced GUID keyword that SaveConnectionPoint writes
                            // without a name, so only points of this protocol are returned.
                            using (var searcher = AdsiUtility.CreateDirectorySearcher(containerDE, string.Format("(keywords={0})", protocolGuid.ToString("B")), new []{"keywords"}, SearchScope.OneLevel))
                            {
                                using (var serviceConnectionPoints = searcher.FindAll())
                                {
                                    foreach (SearchResult r in serviceConnectionPoints)
                                    {
                                        var keywords = (AdsiUtility.GetValueForSearchResultProperty(r, "keywords") as object[]).Cast<string>().ToArray();
                                        // Keyword names match case-insensitively. A name stored
                                        // more than once keeps all its values in order, and
                                        // single-valued fields take the first one.
                                        var values = ReadKeywordValues(keywords);
                                        var connectionPoint = new ConnectionPointDescription();
                                        connectionPoint.ProtocolVersion = protocolGuid;
                                        if (values.ContainsKey("VERSION.CompanyName"))
                                        {
                                            connectionPoint.CompanyName = values["VERSION.CompanyName"].FirstOrDefault();
                                        }
                                        if (values.ContainsKey("VERSION.ProductName"))
                                        {
                                            connectionPoint.ProductName = values["VERSION.ProductName"].FirstOrDefault();
                                        }
                                        if (values.ContainsKey("VERSION.ProductVersion"))
                                        {
                                            connectionPoint.ProductVersion = values["VERSION.ProductVersion"].FirstOrDefault();
                                        }
                                        if (values.ContainsKey("CONFIGURATION.CONNECTION_ID"))
                                        {
                                            // Guid parsing throws on a malformed value, which
                                            // aborts the whole enumeration through the outer
                                            // catch.
                                            connectionPoint.ConnectionId = new Guid(values["CONFIGURATION.CONNECTION_ID"].FirstOrDefault());
                                        }
                                        if (values.ContainsKey("CONFIGURATION.SERVICE_DNS_Name"))
                                        {
                                            connectionPoint.QuickConnectServiceDNSName = values["CONFIGURATION.SERVICE_DNS_Name"].FirstOrDefault();
                                        }
                                        if (values.ContainsKey("CONFIGURATION.SERVICE_URL"))
                                        {
                                            connectionPoint.ServiceURL = values["CONFIGURATION.SERVICE_URL"].FirstOrDefault();
                                        }
                                        if (values.ContainsKey("LastUpdated"))
                                        {
                                            // Parsed with the invariant culture as UTC, matching
                                            // the round-trip "O" text that SaveConnectionPoint
                                            // writes. The time's own colons stay in the value,
                                            // because the name ends at the first colon.
                                            connectionPoint.LastUpdated = DateTime.Parse(values["LastUpdated"].FirstOrDefault(), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                                        }
                                        if (values.ContainsKey("CONFIGURATION.REPLICATION.GROUP_ID"))
                                        {
                                            connectionPoint.ReplicationGroupId = new Guid(values["CONFIGURATION.REPLICATION.GROUP_ID"].FirstOrDefault());
                                        }
                                        if (values.ContainsKey("CONFIGURATION.SERVICE_ID"))
                                        {
                                            connectionPoint.ServiceId = new Guid(values["CONFIGURATION.SERVICE_ID"].FirstOrDefault());
                                        }
                                        if(values.ContainsKey("SITE"))
                                        {
                                            connectionPoint.Site=values["SITE"].FirstOrDefault();
                                        }
                                        if(values.ContainsKey("CONFIGURATION.SUPPORTED_ACTION"))
                                        {
                                            // Multi-valued: there is one keyword per supported
                                            // action.
                                            connectionPoint.SupportedActions=values["CONFIGURATION.SUPPORTED_ACTION"].ToList();
                                        }
                                        if(values.ContainsKey("CONFIGURATION.UPDATE_PERIOD"))
                                        {
                                            var updatePeriod=0;
                                            // An unparsable period leaves 0 instead of failing.
                                            int.TryParse(values["CONFIGURATION.UPDATE_PERIOD"].FirstOrDefault(), out updatePeriod);
                                            connectionPoint.UpdatePeriod=updatePeriod;
                                        }
                                        result.Add(connectionPoint);
                                    }
                                }
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                log.WarnException("Can't enumerate Connection Points",ex);
                return new IConnectionPointDescription[0];
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Writes the connection point into every naming context, each inside its own try, so a
        /// failure in one domain is logged and the others are still updated. The entry's DN uses
        /// the naming attribute for serviceConnectionPoint and a name built from the service DNS
        /// name and the connection id, under the same fixed container that enumeration and deletion
        /// use.
        /// </summary>
        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            log.Debug("{");
            try
            {
                CheckConnection();
                if(NamingContexts.Count == 0)
                {
                    return;
                }
                foreach (var namingContext in adConnection.NamingContexts.GetAllNamingContexts())
                {
                    try
                    {
                        var path=namingContext.Path;
                        var systemDn=AdParser.BuildDnS("cn=System", path);
                        var containerDN = AdParser.BuildDnS("cn=QuickConnect,cn=Torritix Software,cn=System", path);
                        var objectDN = ConnectorConfig.MakeConnectionPointName(connectionPointDescription.QuickConnectServiceDNSName, connectionPointDescription.ConnectionId);
                        var serviceConnectionPointDN = AdParser.BuildDnS(GetNamingAttributeForObjectType("serviceConnectionPoint"), objectDN, containerDN);
                        // In forest mode the write goes to a controller of the domain that owns
                        // this naming context.
                        var bindingInfo = GetReadWriteBinding(path);
                        // A missing entry is created along with any missing containers on the
                        // configured path below cn=System, ending with the connection point
                        // itself.
                        if (!AdsiUtility.DirectoryEntryExists(bindingInfo, serviceConnectionPointDN))
                        {
                            var pathDescription = configuration.ConnectionPointPathDescription;
                            pathDescription.Add(new PathDescriptionEntry { Name = objectDN, ObjectType = "serviceConnectionPoint" });

                            Utils.CreatePath(bindingInfo, systemDn, pathDescription, GetNamingAttributeForObjectType);
                        }
                        using (var connectionPointDE = AdsiUtility.CreateDirectoryEntry(bindingInfo, serviceConnectionPointDN))
                        {
                            var valuesIn = new List<string>();
                            // A null or empty value yields "name:", which keywordRegex cannot
                            // match, so that field reads back as unset and not as an empty string.
                            valuesIn.Add(MakeKeyword("VERSION.CompanyName", connectionPointDescription.CompanyName));
                            // Round-trip format, so EnumerateConnectionPoints can parse the exact
                            // instant back.
                            valuesIn.Add(MakeKeyword("LastUpdated", connectionPointDescription.LastUpdated.ToString("O")));
                            valuesIn.Add(MakeKeyword("VERSION.ProductName", connectionPointDescription.ProductName));
                            valuesIn.Add(MakeKeyword("VERSION.ProductVersion", connectionPointDescription.ProductVersion));
                            valuesIn.Add(MakeKeyword("CONFIGURATION.CONNECTION_ID", connectionPointDescription.ConnectionId.ToString("B")));
                            valuesIn.Add(MakeKeyword("CONFIGURATION.SERVICE_DNS_Name", connectionPointDescription.QuickConnectServiceDNSName));
                            valuesIn.Add(MakeKeyword("CONFIGURATION.SERVICE_URL", connectionPointDescription.ServiceURL));
                            valuesIn.Add(MakeKeyword("CONFIGURATION.REPLICATION.GROUP_ID", connectionPointDescription.ReplicationGroupId.ToString("B")));
                            valuesIn.Add(MakeKeyword("CONFIGURATION.SERVICE_ID", connectionPointDescription.ServiceId.ToString("B")));
                            valuesIn.Add(MakeKeyword("SITE", connectionPointDescription.Site));
                            valuesIn.Add(MakeKeyword("CONFIGURATION.UPDATE_PERIOD", connectionPointDescription.UpdatePeriod.ToString()));
                            // Stored without a name so the equality search in
                            // EnumerateConnectionPoints finds it. ReadKeywordValues skips it
                            // because it has no colon.
                            valuesIn.Add(connectionPointDescription.ProtocolVersion.ToString("B"));
                            foreach(var action in connectionPointDescription.SupportedActions)
                            {
                                valuesIn.Add(MakeKeyword("CONFIGURATION.SUPPORTED_ACTION", action));
                            }
                            AdsiUtility.SetPropertyValues(connectionPointDE,  "keywords",valuesIn);
                            // Property changes on a DirectoryEntry stay in its local cache until
                            // CommitChanges writes them to the server.
                            connectionPointDE.CommitChanges();
                        }
                    }
                    catch(Exception ex)
                    {
                        log.ErrorException("Can't save Connection Point", ex);
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Removes the connection point from each naming context where it exists, building the DN
        /// the same way as SaveConnectionPoint. Errors in one context are logged and the loop
        /// continues.
        /// </summary>
        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            log.Debug("{");
            try
            {
                CheckConnection();
                if(NamingContexts.Count == 0)
                {
                    return;
                }
                foreach (var namingContext in adConnection.NamingContexts.GetAllNamingContexts())
                {
                    try
                    {
                        var path = namingContext.Path;
                        var containerDN = AdParser.BuildDnS("cn=QuickConnect,cn=Torritix Software,cn=System", path);
                        var objectDN = ConnectorConfig.MakeConnectionPointName(connectionPointDescription.QuickConnectServiceDNSName, connectionPointDescription.ConnectionId);
                        var serviceConnectionPointDN = AdParser.BuildDnS(GetNamingAttributeForObjectType("serviceConnectionPoint"), objectDN, containerDN);
                        var bindingInfo = GetReadWriteBinding(path);
                        if (AdsiUtility.DirectoryEntryExists(bindingInfo, serviceConnectionPointDN))
                        {
                            using (var connectionPointDE = AdsiUtility.CreateDirectoryEntry(bindingInfo, serviceConnectionPointDN))
                            {
                                // DeleteTree removes the entry together with any children it has.
                                connectionPointDE.DeleteTree();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorException("Can't delete Connection Point", ex);
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }
        #endregion

        #region private funcs

        /// <summary>
        /// Groups keywords by name in a case-insensitive dictionary, ignoring empty strings and
        /// keywords that do not match keywordRegex. For example, "SITE:A", "site:B" and a bare GUID
        /// give one key, SITE, with values A and B.
        /// </summary>
        static private Dictionary<string, List<string>> ReadKeywordValues(string[] keywords)
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var keyword in keywords)
            {
                if (!string.IsNullOrEmpty(keyword))
                {
                    var m = keywordRegex.Match(keyword);
                    if (m.Success)
                    {
                        var name = m.Groups["name"].Value;
                        List<string> valueList;
                        if (!result.TryGetValue(name, out valueList))
                        {
                            valueList = new List<string>();
                            result.Add(name, valueList);
                        }
                        valueList.Add(m.Groups["value"].Value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inverse of ReadKeywordValues for one pair: "SITE" and "A" become "SITE:A".
        /// </summary>
        private static string MakeKeyword(string name, string value)
        {
            return string.Format(keywordPattern, name, value);
        }
        #endregion
    }
}
