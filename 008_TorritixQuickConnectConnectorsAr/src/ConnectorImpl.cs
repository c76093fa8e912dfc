/*
 * Adapts the generic ADSI connector to a directory reached through the "EDMS:" ADSI provider. The
 * directory is shown as two synthetic top nodes, one for Active Directory and one for ADAM, whose
 * children are the managed domains and ADAM partitions listed in each node's edsaMember attribute.
 * Connect builds the binding, probes the provider, loads configuration and fills the shared
 * naming-context table, which scope selection, import filtering, browsing and IsParent all read;
 * Disconnect clears it. Import filters for managed domains narrow to changed objects using
 * per-domain USN cookies. Connection point objects are written and read per managed domain as
 * "name:value" keywords.
 */
namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading;

    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.AdsiHelpers.Extensions;
    using Torritix.QuickConnect.Connectors.AdsiConnector;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ControlsStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    using Interop.ActiveDs;
    using Interop.ArsAdsi;

    using NLog;

    using LdapFilter = AdsiHelpers.LdapFilter;
    using LdapFilterOperator = AdsiHelpers.LdapFilterOperator;
    
    #endregion

    /// <summary>
    /// Connect must succeed before the browsing, scope and connection-point members are used,
    /// because they depend on the connection, binding and naming contexts set up there.
    /// </summary>
    public class ConnectorImpl : AdsiConnectorImpl, IConnectionPointSupport
    {
        /// <summary>
        /// Format of one keyword value, name and value joined by a colon; ReadKeywordValues parses
        /// the same shape back.
        /// </summary>
        private const string keywordPattern = "{0}:{1}";

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The name is the text before the first colon and the value is everything after it, which
        /// must be at least one character. For example "SITE:a:b" gives name "SITE" and value
        /// "a:b", while "SITE:" or a bare GUID with no colon does not match at all.
        /// </summary>
        private static readonly Regex keywordRegex = new Regex(@"(?'name'[^:]+):(?'value'.+)$");

        /// <summary>
        /// Pseudo attribute that callers may request. It is never sent to the directory: Import and
        /// ReimportObject swap it for edsvaDeprovisionStatus and add it back to entries that carry
        /// that attribute.
        /// </summary>
        public static readonly QcAttribute deprovisionAttribute =
            new QcAttribute("deprovision_C582DC29-4195-47a1-9753-074AA70F7B6F", true);

        /// <summary>
        /// Null while disconnected; set at the start of Connect and used by every DirectoryEntry
        /// this class creates.
        /// </summary>
        private BindingInfo bindingInfo;

        /// <summary>
        /// Non-null exactly while connected; IsConnected and CheckConnection test only this field.
        /// </summary>
        private DirectoryEntry connection;

        /// <summary>
        /// Loaded in Connect; supplies the container classes for browsing and the path layout used
        /// when creating connection points.
        /// </summary>
        private ArsConnectorConfig configuration;

        private IConnectorConfigProvider connectorConfigProvider;

        /// <summary>
        /// Holds the two top nodes and their managed domain and partition lists; filled by
        /// InternalInitialization and emptied by Disconnect.
        /// </summary>
        private ArsNamingContexts namingContexts = new ArsNamingContexts();

        /// <summary>
        /// Passed to every creation, move and modification strategy and applied to entries before
        /// their changes are committed.
        /// </summary>
        private IControlsStrategy controlsStrategy;

        /// <summary>
        /// Built lazily by GetUpdateObjectReferenceStrategy and dropped on Disconnect, so the
        /// schema's link attributes are read at most once per connection.
        /// </summary>
        private LinkAttributesManager linkAttributesManager;

        public ConnectorImpl(IConnectorConfigProvider connectorConfigProvider, IControlsStrategy controlsStrategy)
        {
            this.connectorConfigProvider = connectorConfigProvider;
            this.controlsStrategy = controlsStrategy;
        }

        /// <summary>
        /// Uses the default ControlsStrategy.
        /// </summary>
        public ConnectorImpl(IConnectorConfigProvider connectorConfigProvider)
            : this(connectorConfigProvider, new ControlsStrategy())
        {
        }

        /// <summary>
        /// Reads configuration through FileConfigProvider.
        /// </summary>
        public ConnectorImpl()
            : this(new FileConfigProvider())
        {
        }

        protected override BindingInfo Binding
        {
            get
            {
                return this.bindingInfo;
            }
        }

        /// <summary>
        /// Throws instead of returning false, so callers that do not catch exceptions stop before
        /// touching the directory.
        /// </summary>
        protected override void CheckConnection()
        {
            if (this.connection == null)
            {
                throw new System.ApplicationException(ErrorStrings.NotConnected);
            }
        }

        protected override INamingContexts NamingContexts
        {
            get
            {
                return this.namingContexts;
            }
        }

        /// <summary>
        /// Reads the DNs of the two top nodes from RootDSE and builds their child lists. It must
        /// run after the binding exists, and it is the only place the naming-context table is
        /// filled.
        /// </summary>
        private void InternalInitialization()
        {
            using (DirectoryEntry rootDseEntry = AdsiUtility.CreateDirectoryEntry(this.Binding, "RootDSE"))
            {
                using (DirectoryEntry activeDirectoryEntry = 
                    AdsiUtility.CreateDirectoryEntry(this.Binding, rootDseEntry.Properties["edsaActiveDirectoryDN"].Value as string))
                {
                    this.namingContexts.ActiveDirectoryNode = this.RootDirectoryEntryAsContainerEntry(activeDirectoryEntry);
                    // Only members whose objectCategory is domainDNS become managed domains.
                    this.namingContexts.ManagedDomains = this.SearchMembers(
                        activeDirectoryEntry,
                        LdapFilter.CreateComparison("objectCategory", LdapFilterOperator.Equals, "domainDNS").ToString());
                }

                using (DirectoryEntry adamEntry = AdsiUtility.CreateDirectoryEntry(this.Binding, rootDseEntry.Properties["edsaADAMDN"].Value as string))
                {
                    this.namingContexts.AdamNode = this.RootDirectoryEntryAsContainerEntry(adamEntry);
                    // A null filter keeps every member, so each listed ADAM partition is managed.
                    this.namingContexts.ManagedAdamPartitions = this.SearchMembers(adamEntry, null);
                }
            }
        }

        /// <summary>
        /// Mono's System.DirectoryServices has no attribute scoped query (nor has OpenLDAP the
        /// control); there the members are read from edsaMember and searched one by one.
        /// </summary>
        private static readonly bool IsAttributeScopeQuerySupported =
            typeof(DirectorySearcher).GetProperty("AttributeScopeQuery") != null;

        /// <summary>
        /// The objects listed in edsaMember of the node that match the filter (all of them for a null filter).
        /// </summary>
        private IList<ContainerEntry> SearchMembers(DirectoryEntry node, string filter)
        {
            // With attribute scope query one base search over the node returns every object named
            // in edsaMember that matches the filter.
            if (IsAttributeScopeQuerySupported)
            {
                return this.SearchMembersByAttributeScopeQuery(node, filter);
            }

            var result = new List<ContainerEntry>();
            // The fallback loads edsaMember explicitly and then runs one base-scope search per
            // member DN. A member that fails the filter contributes nothing, and a null filter
            // leaves the searcher's default filter in place.
            node.RefreshCacheSafely(AttributeNames.edsaMember);
            foreach (object memberDn in node.Properties[AttributeNames.edsaMember])
            {
                using (DirectoryEntry member = AdsiUtility.CreateDirectoryEntry(this.Binding, memberDn.ToString()))
                using (DirectorySearcher searcher = new DirectorySearcher(member))
                {
                    searcher.SearchScope = SearchScope.Base;
                    if (filter != null)
                    {
                        searcher.Filter = filter;
                    }

                    result.AddRange(this.SearchRootContainers(searcher, "edsvaPrintableName"));
                }
            }

            return result;
        }

        private IList<ContainerEntry> SearchMembersByAttributeScopeQuery(DirectoryEntry node, string filter)
        {
            using (DirectorySearcher searcher = new DirectorySearcher(node))
            {
                if (filter != null)
                {
                    searcher.Filter = filter;
                }

                searcher.SearchScope = SearchScope.Base;
                // A base-scope search with AttributeScopeQuery set runs against the objects
                // referenced by edsaMember, not against the node itself.
                searcher.AttributeScopeQuery = AttributeNames.edsaMember;

                return this.SearchRootContainers(searcher, "edsvaPrintableName").ToList();
            }
        }

        /// <summary>
        /// Shared scope logic for a managed domain. The Active Directory node counts as included by
        /// default only when the configuration has no scope entries at all, so an empty
        /// configuration imports every managed domain.
        /// </summary>
        private IList<ScopeEntry> GetScopeForManagedDomain(
            IList<ScopeEntry> allScopeConfiguration, ContainerEntry managedDomain, out bool isImportNeeded)
        {
            ScopeEntryType namingContextParentNodeInitialType = allScopeConfiguration.Count == 0 ? ScopeEntryType.Include : ScopeEntryType.Exclude;
            return this.GetScopeForNamingContext(
                allScopeConfiguration, 
                managedDomain, 
                this.namingContexts.ActiveDirectoryNode, 
                namingContextParentNodeInitialType,
                out isImportNeeded);
        }

        /// <summary>
        /// ADAM partitions always start from an excluded parent, so a partition is imported only
        /// when an entry includes its ADAM node, the partition itself or something inside it.
        /// </summary>
        private IList<ScopeEntry> GetScopeForAdamPartition(IList<ScopeEntry> allScopeConfiguration, ContainerEntry adamPartition, out bool isImportNeeded)
        {
            return this.GetScopeForNamingContext(
                allScopeConfiguration, 
                adamPartition, 
                this.namingContexts.AdamNode,
                ScopeEntryType.Exclude,
                out isImportNeeded);
        }

        /// <summary>
        /// Specifies scope for naming context.
        /// </summary>
        /// <remarks>
        /// A naming context is implicitly included if it was not explicitly specified in the scope, and
        /// parent node is included.
        /// </remarks>
        private IList<ScopeEntry> GetScopeForNamingContext(
            IList<ScopeEntry> allScopeConfiguration, 
            ContainerEntry namingContext,
            ContainerEntry namingContextParentNode,
            ScopeEntryType namingContextParentNodeDefaultStatus,
            out bool isImportNeeded)
        {
            // Collect scope entries for naming context.
            // We need scope entry for naming context itself and entries whose point to its container.
            List<ScopeEntry> namingContextScope = new List<ScopeEntry>();
            // Starts from the caller's default and is overwritten by every entry that names the
            // parent node, so the last such entry wins.
            ScopeEntryType namingContextParentNodeStatus = namingContextParentNodeDefaultStatus;
            bool isNamingContextNodeExplicitlyPresent = false;

            foreach (ScopeEntry scopeEntry in allScopeConfiguration)
            {
                if (namingContextParentNode.Id.Equals(scopeEntry.Container.Id, StringComparison.OrdinalIgnoreCase))
                {
                    // Scope entry points to naming context parent node.
                    namingContextParentNodeStatus = scopeEntry.Type;
                }
                else if (namingContext.Id.Equals(scopeEntry.Container.Id, StringComparison.OrdinalIgnoreCase))
                {
                    // Scope entry points to naming context node.
                    isNamingContextNodeExplicitlyPresent = true;
                    // An entry naming the partition or domain itself is kept with its own type,
                    // and its presence stops the implicit include added below.
                    namingContextScope.Add(scopeEntry);
                }
                else
                {
                    // Any other entry is kept only when its nearest naming context is this one,
                    // which drops entries that belong to other domains or partitions.
                    ContainerEntry scopeEntryNearestNamingContext = this.namingContexts.GetNearestNamingContext(scopeEntry.Container.Path);
                    if (scopeEntryNearestNamingContext != null &&
                        namingContext.Id.Equals(scopeEntryNearestNamingContext.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        namingContextScope.Add(scopeEntry);
                    }
                }
            }

            // Example: the configuration holds only "Include Active Directory node" and domain X
            // is not listed. The parent status becomes Include, an Include entry for X is added
            // here, and isImportNeeded comes out true.
            if (namingContextParentNodeStatus == ScopeEntryType.Include && !isNamingContextNodeExplicitlyPresent)
            {
                // Manually create scope entry for naming context node.
                namingContextScope.Add(new ScopeEntry(namingContext, ScopeEntryType.Include));
            }

            // Import is needed when at least one kept entry is an Include; a scope made only of
            // Excludes imports nothing.
            isImportNeeded = false;
            foreach (ScopeEntry scopeEntry in namingContextScope)
            {
                if (scopeEntry.Type == ScopeEntryType.Include)
                {
                    isImportNeeded = true;
                    break;
                }
            }

            return namingContextScope;
        }

        /// <summary>
        /// Collects what a later run needs to judge whether a delta import is possible: the LDAP
        /// server the domain is served by, the domain's highest committed USN, and the RootDSE's
        /// highest committed USN.
        /// </summary>
        private DomainImportCookie GetDomainImportCookie(string domainDn)
        {
            IADsLargeInteger domainRootUsn = Utils.GetRootDseProperty(this.Binding, "edsvaHighestCommittedUsn") as IADsLargeInteger;
            long rootUsn = AdsiUtility.ConvertIADsLargeIntegerToLong(domainRootUsn);

            string ldapServer;
            long usn;

            DomainImportCookie result;

            using (DirectoryEntry domainEntry = AdsiUtility.CreateDirectoryEntry(Binding, domainDn))
            {
                // Loads both attributes into the property cache before they are read below.
                domainEntry.RefreshCacheSafely("edsvaHighestCommittedUsn", "edsaLDAPServer");

                ldapServer = (string)AdsiUtility.GetPropertyValue(domainEntry, "edsaLDAPServer");

                domainRootUsn = AdsiUtility.GetPropertyValue(domainEntry, "edsvaHighestCommittedUsn") as IADsLargeInteger;
                usn = AdsiUtility.ConvertIADsLargeIntegerToLong(domainRootUsn);

                result = new DomainImportCookie(domainDn, ldapServer, usn, rootUsn);
            }
            return result;
        }

        /// <summary>
        /// Attaches a control carrying the product version string to the entry's underlying object.
        /// </summary>
        private void SetQuickConnectControlToConnection(DirectoryEntry conn)
        {
            conn.GetEdmObject().set_Control(
                    "QuickConnect_Version",
                    true,
                    SolutionWideGlobals.ProductVersionWithBuildAndRevisionNumber);
        }

        /// <summary>
        /// Writes client details onto the session object whose DN RootDSE reports in
        /// edsaClientSessionDN.
        /// </summary>
        private void RegisterArsSession()
        {
            string r = Utils.GetRootDseProperty(this.bindingInfo, "edsaClientSessionDN") as string;
            using (DirectoryEntry de = AdsiUtility.CreateDirectoryEntry(this.bindingInfo, r))
            {
                AdsiUtility.SetPropertyValue(
                        de,
                        "edsvaClientVersion",
                        SolutionWideGlobals.ProductVersionWithBuildAndRevisionNumber);
                // The culture's LCID is written in hexadecimal, so 1033 becomes "409".
                AdsiUtility.SetPropertyValue(
                        de,
                        "edsvaClientLocale",
                        Thread.CurrentThread.CurrentCulture.LCID.ToString("X"));
                // Dns.GetHostEntry with an empty string resolves the local machine, so its host
                // name is recorded.
                AdsiUtility.SetPropertyValue(
                        de,
                        "edsvaClientHost",
                        Dns.GetHostEntry(string.Empty).HostName);

                // Controls are applied before CommitChanges so that they take effect for this
                // write.
                this.controlsStrategy.ApplyControls(de);

                de.CommitChanges();
            }
        }

        #region Overrides of AdsiConnectorImpl

        /// <summary>
        /// The synthetic top nodes are never imported, so they return no scope. Each real naming
        /// context is routed to its domain or partition rules, and any other container is rejected
        /// with ArgumentException.
        /// </summary>
        protected override IList<ScopeEntry> GetScopeForNamingContext(IList<ScopeEntry> allScopeConfiguration, ContainerEntry namingContext, out bool isImportNeeded)
        {
            // Select only those scope entries that are related to the specified naming context.
            if (this.namingContexts.IsActiveDirectoryNode(namingContext.Path))
            {
                isImportNeeded = false;
                return null;
            }
            if (this.namingContexts.IsAdamNode(namingContext.Path))
            { 
                isImportNeeded = false;
                return null;
            }
            if (this.namingContexts.IsManagedDomain(namingContext))
            {
                return this.GetScopeForManagedDomain(allScopeConfiguration, namingContext, out isImportNeeded);
            }
            if (this.namingContexts.IsManagedAdamPartition(namingContext))
            {
                return this.GetScopeForAdamPartition(allScopeConfiguration, namingContext, out isImportNeeded);
            }
            
            throw new System.ArgumentException("invalid parameter", "namingContext");
        }

        /// <summary>
        /// Constructs naming context specific filter.
        /// </summary>
        protected override LdapFilter GetFilterForNamingContext(ImportContext context, ContainerEntry namingContext, ref string currentImportRunCookie)
        {
            LdapFilter filter = null;
            // Only managed domains get delta filtering and cookie tracking; ADAM partitions always
            // use their full object-type filter.
            if (this.namingContexts.IsManagedDomain(namingContext))
            {                
                // A well-known mapping for the object type takes priority over the filter derived
                // from the type.
                if (!WellKnownAdFilters.Map.TryGetValue(context.ObjectType, out filter))
                {
                    filter = this.GetFilterForObjectType(context.ObjectType);
                }

                // The run cookie gathers one DomainImportCookie per domain, because each call for
                // a domain parses the XML it receives, adds that domain and writes it back through
                // the ref parameter.
                ArsImportCookie curr = currentImportRunCookie == null
                                           ? new ArsImportCookie()
                                           : XmlTools.CreateFromXmlString<ArsImportCookie>(currentImportRunCookie);

                DomainImportCookie currentDomainCookie = this.GetDomainImportCookie(namingContext.Path);
                curr.Add(currentDomainCookie);

                currentImportRunCookie = XmlTools.GetXmlRepresentation((System.Xml.Serialization.IXmlSerializable)curr);

                // Without a previous cookie, or when it lacks this domain, the full filter is
                // returned.
                if (!string.IsNullOrEmpty(context.ImportCookie))
                {
                    ArsImportCookie prev = XmlTools.CreateFromXmlString<ArsImportCookie>(context.ImportCookie);

                    // Previous import session has DomainImportCookie for the specified naming context,
                    // create reduced importing filter.
                    if (prev.Contains(namingContext.Path))
                    {
                        // DC hasn't been changed.

                        DomainImportCookie prevDomainCookie = prev[namingContext.Path];

                        // USNs are only comparable on the same server. If the domain is now served
                        // by another LDAP server, the full filter is used even though a previous
                        // cookie exists.
                        if (string.Equals(prevDomainCookie.LdapServer, currentDomainCookie.LdapServer, StringComparison.OrdinalIgnoreCase))
                        {
                            // Only objects that have changed since the last import session should be imported,
                            // which means objects with USN greater than the stored one.
                            LdapFilter deltaUsn = LdapFilter.CreateComparison("uSNChanged", LdapFilterOperator.GreaterOrEqualThen, (prevDomainCookie.DomainUsn + 1).ToString());
                            // Example: with a stored domain USN of 1000 this part matches objects
                            // of the type with uSNChanged of at least 1001.
                            deltaUsn = LdapFilter.CreateComposite(LdapFilterOperator.And, filter, deltaUsn);

                            // Due to link attribute design, a change of a linked object doesn't bump up the uSNChanged value
                            // of the referencing object, so uSNChanged alone does not select all objects that have changed.
                            // edsaUsnChanged reflects all modifications affecting the object itself and any changes in links and backlinks.
                            LdapFilter linkedObjectsDeltaUsn = LdapFilter.CreateComparison("edsaUsnChanged", LdapFilterOperator.GreaterOrEqualThen, (prevDomainCookie.VaUsn + 1).ToString());
                            linkedObjectsDeltaUsn = LdapFilter.CreateComposite(LdapFilterOperator.And, filter, linkedObjectsDeltaUsn);

                            // Final shape: (type AND uSNChanged >= stored+1) OR (type AND
                            // edsaUsnChanged >= stored+1), so an object changed in either way is
                            // imported.
                            filter = LdapFilter.CreateComposite(LdapFilterOperator.Or, deltaUsn, linkedObjectsDeltaUsn);
                        }
                    }
                }
            }
            else if (this.namingContexts.IsManagedAdamPartition(namingContext))
            {
                if (!WellKnownAdamFilters.Map.TryGetValue(context.ObjectType, out filter))
                {
                    filter = this.GetFilterForObjectType(context.ObjectType);
                }
            }
            else
            {
                throw new System.ArgumentException("invalid parameter", "namingContext");
            }

            return filter;
        }

        /// <summary>
        /// Wraps base.Import in an ordinary method so the iterator below can reach the base
        /// implementation.
        /// </summary>
        private IEnumerable<SystemEntry> BaseImport(ImportContext context)
        {
            return base.Import(context);
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is imported until the caller enumerates. The real
        /// edsvaDeprovisionStatus attribute stays on each entry next to the added pseudo attribute.
        /// </summary>
        private IEnumerable<SystemEntry> ImportWithDeprovisionStatus(ImportContext context)
        {
            foreach (SystemEntry entry in this.BaseImport(context))
            {
                if (entry.Attributes.Contains("edsvaDeprovisionStatus"))
                {
                    entry.Attributes.Add(deprovisionAttribute);
                }
                yield return entry;
            }
        }

        public override IEnumerable<SystemEntry> Import(ImportContext context)
        {
            // Changes the caller's AttributesToLoad in place, and does so straight away, before
            // the lazy import runs: the pseudo name is removed and the directory attribute is
            // requested instead.
            if (context.AttributesToLoad.Contains(deprovisionAttribute.Name))
            {
                context.AttributesToLoad.Remove(deprovisionAttribute.Name);
                context.AttributesToLoad.Add("edsvaDeprovisionStatus");
                return this.ImportWithDeprovisionStatus(context);
            }
            return this.BaseImport(context);
        }

        public override SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            // A null attribute list is passed through unchanged, and a supplied list is modified
            // in place, as in Import.
            if (attributesToLoad != null && attributesToLoad.Contains(deprovisionAttribute.Name))
            {
                attributesToLoad.Remove(deprovisionAttribute.Name);
                attributesToLoad.Add("edsvaDeprovisionStatus");
            }
            SystemEntry se = base.ReimportObject(objectToReimport, attributesToLoad);
            // The pseudo attribute is added only when the reimported entry actually carries
            // edsvaDeprovisionStatus.
            if (se != null && se.Attributes != null && se.Attributes.Contains("edsvaDeprovisionStatus"))
            {
                se.Attributes.Add(deprovisionAttribute);
            }
            return se;
        }

        /// <summary>
        /// Checks the well-known naming-attribute map first and falls back to the base rule for
        /// unmapped types; the connection-point code also uses this to build DNs.
        /// </summary>
        protected override string GetNamingAttributeForObjectType(string objectType)
        {
            string attribute;
            if (!WellKnownNamingAttributes.Map.TryGetValue(objectType, out attribute))
            {
                attribute = base.GetNamingAttributeForObjectType(objectType);
            }
            return attribute;
        }

        protected override IObjectCreationStrategy GetObjectCreationStrategy(string objectType)
        {
            // Only the object type "user", in any letter case, gets the user-specific creation
            // strategy; every other type shares the common one.
            if (string.Compare(objectType, "user", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return new ArsUserCreationStrategy(this.controlsStrategy);
            }

            return new ArsCommonObjectCreationStrategy(this.controlsStrategy);
        }

        protected override IMoveObjectStrategy GetMoveObjectStrategy()
        {
            return new ArsMoveObjectStrategy(this.controlsStrategy);
        }

        /// <summary>
        /// objectType is ignored, so every type gets the same modification strategy.
        /// </summary>
        protected override IObjectModificationStrategy GetObjectModificationStrategy(string objectType)
        {
            return new ArsCommonObjectModificationStrategy(this.controlsStrategy);
        }

        /// <summary>
        /// Needs configuration, so it can only run after Connect. The result is an OR of
        /// objectCategory equality tests, one per configured container class, so with classes A and
        /// B it is (objectCategory=A) OR (objectCategory=B).
        /// </summary>
        protected override LdapFilter GetBrowseFilter()
        {
            LdapFilter[] filters = new LdapFilter[this.configuration.ContainerClasses.Count];
            int i = 0;
            foreach (string containerClass in this.configuration.ContainerClasses)
            {
                filters[i++] = LdapFilter.CreateComparison("objectCategory", LdapFilterOperator.Equals, containerClass);
            }
            return LdapFilter.CreateComposite(LdapFilterOperator.Or, filters);
        }

        /// <summary>
        /// Check if child container entry is member of the parent container entry.
        /// </summary>
        /// <param name="parentDn">Parent container entry.</param>
        /// <param name="possibleChildDn">Child container entry.</param>
        protected override bool IsParent(string parentDn, string possibleChildDn)
        {
            this.CheckConnection();

            bool isParent = false;
            // Below a synthetic top node, any DN whose nearest naming context is a managed domain
            // (or, for the ADAM node, a managed partition) counts as a child, however deep it
            // sits. Unmanaged naming contexts never do.
            if (this.namingContexts.IsActiveDirectoryNode(parentDn))
            {
                ContainerEntry childNamingContext = this.namingContexts.GetNearestNamingContext(possibleChildDn);
                if (childNamingContext != null && this.namingContexts.IsManagedDomain(childNamingContext))
                {
                    isParent = true;
                }
            }
            else if (this.namingContexts.IsAdamNode(parentDn))
            {
                ContainerEntry childNamingContext = this.namingContexts.GetNearestNamingContext(possibleChildDn);
                if (childNamingContext != null && this.namingContexts.IsManagedAdamPartition(childNamingContext))
                {
                    isParent = true;
                }
            }
            else
            {
                isParent = base.IsParent(parentDn, possibleChildDn);
            }

            return isParent;
        }

        public override IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            this.CheckConnection();

            // A null root is the browse root, and its children are exactly the two synthetic top
            // nodes.
            if (rootContainer == null)
            {
                return new[] { this.namingContexts.ActiveDirectoryNode, this.namingContexts.AdamNode };
            }

            if (this.namingContexts.IsActiveDirectoryNode(rootContainer.Path))
            {
                // The top nodes return the lists cached at Connect rather than querying the
                // directory.
                return this.namingContexts.ManagedDomains;
            }

            if (this.namingContexts.IsAdamNode(rootContainer.Path))
            {
                return this.namingContexts.ManagedAdamPartitions;
            }

            return base.GetChildren(rootContainer);
        }
        #endregion

        public override void Connect(IConnectionParameterCollection connectionParameters)
        {
            // Reconnecting first drops any earlier connection and its cached naming contexts.
            this.Disconnect();

            try
            {
                ARSConnectionInfoHelper conInfoHelper = new ARSConnectionInfoHelper(connectionParameters);

                this.bindingInfo = new BindingInfo();
                this.bindingInfo.ProviderPrefix = "EDMS:";

                // A replication group name is bound with extra binding options; a server address
                // and any unrecognized type bind to the named server.
                switch (conInfoHelper.ServerType)
                {
                    case ARSServerType.ReplicationGroupName:
                        this.bindingInfo.Options = 0x10000;
                        this.bindingInfo.ServerName = conInfoHelper.ServerReplicationGroupName;
                        break;

                    case ARSServerType.ServerAddress:
                    default:
                        this.bindingInfo.ServerName = conInfoHelper.Server;
                        break;
                }

                // When the service account is used, no user name or password is set on the
                // binding.
                if (!conInfoHelper.UseServiceAccount)
                {
                    this.bindingInfo.UserFullName = conInfoHelper.User;
                    this.bindingInfo.UserPassword = conInfoHelper.Password;
                }

                // Ensure that corresponding ADSI provider is installed before any operation.
                try
                {
                    var iADsOpenDSObject = (IADsOpenDSObject)AdsMarshal.BindToMoniker(this.bindingInfo.ProviderPrefix);
                }
                catch (System.Runtime.InteropServices.COMException ce)
                {
                    // Only this COM error code is turned into the provider-missing message; any
                    // other COMException from the probe is swallowed and Connect continues.
                    int expectedCode = -2147221020;

                    // 800401E4 (MK_E_SYNTAX)
                    // MK_E_SYNTAX(0x800401E4L) = Invalid syntax
                    if (ce.ErrorCode.Equals(expectedCode))
                    {
                        throw new System.Exception(@"ActiveRoles Server ADSI Provider is not installed on this computer. Install one of supported versions of ActiveRoles Server ADSI Provider specified in the Quick Connect Administrator Guide.");
                    }
                }

                this.connection = AdsiUtility.CreateDirectoryEntry(this.Binding, string.Empty);
                var s = this.connection.GetNativeGuid();
 
                // Configuration is loaded after the connection is created, so a failed bind never
                // reads it.
                this.configuration = this.connectorConfigProvider.GetConnectorConfig();

                // Fills the naming contexts, which every later browse, scope and connection-point
                // call relies on.
                this.InternalInitialization();
            }
            catch (System.Exception ex)
            {
                // Any failure leaves the object fully disconnected and surfaces as one
                // ApplicationException that wraps the original message.
                this.Disconnect();
                throw new System.ApplicationException(string.Format(ErrorStrings.ConnectionFailed, ex.Message)); 
            }
        }

        public override bool IsConnected()
        {
            return this.connection != null;
        }

        /// <summary>
        /// Works even when not connected: only a non-null connection is disposed, and every
        /// connection-derived cache is reset.
        /// </summary>
        public override void Disconnect()
        {
            if (this.connection != null)
            {
                this.connection.Dispose();
            }
            this.connection = null;
            this.bindingInfo = null;
            this.namingContexts.Clear();

            // Dropping the manager makes the next GetUpdateObjectReferenceStrategy read link
            // attributes again from the new connection's schema.
            this.linkAttributesManager = null;
        }

        #region syntax conversion

        /// <summary>
        /// Syntaxes known to this connector's map win; all others fall back to the base mapping.
        /// </summary>
        protected override QcAttributeType GetAttributeSyntax(string adsSyntax)
        {
            QcAttributeType result;
            if (Syntaxes.Map.TryGetValue(adsSyntax, out result))
            {
                return result;
            }

            return base.GetAttributeSyntax(adsSyntax);
        }

        #endregion

        #region display specifier resolving

        protected override DisplaySpecifiersStrategy GetDisplaySpeciferStrategy()
        {
            return new ArsDisplaySpecifiersStrategy();
        }

        /// <summary>
        /// Public entry point to the protected syntax mapping, with the same lookup order.
        /// </summary>
        public QcAttributeType ConvertAttributeSyntaxToQcAttbiuteType(string adsSyntax)
        {
            return this.GetAttributeSyntax(adsSyntax);
        }

        #endregion

        protected override ResolveObjectReferenceStrategy GetResolveObjectReferenceStrategy()
        {
            return new AsqSearchResolveObjectReferenceStrategy(this.SearchPageSize);
        }

        protected override UpdateObjectReferenceStrategy GetUpdateObjectReferenceStrategy()
        {
            // If the schema read fails, the error is logged at debug level and the empty manager
            // is kept. It is not retried until Disconnect clears it.
            if (this.linkAttributesManager == null)
            {
                this.linkAttributesManager = new LinkAttributesManager();
                try
                {
                    this.linkAttributesManager.SetAttributes(new ArsSchemaReader(this.Binding).GetLinkAttributes());
                }
                catch (System.Exception ex)
                {
                    log.DebugException("can't read link attributes from schema", ex);
                }
            }

            return new ArsUpdateObjectReferenceAttributeStrategy(this.linkAttributesManager);
        }

        #region IConnectionPointSupport implementation

        /// <summary>
        /// Enumerates all Connection Point Objects that contain Connection Point description
        /// compatible with provided protocolGuid.
        /// </summary>
        /// <param name="protocolGuid">GUID identifying RPC runtime protocol</param>
        /// <returns>IEnumerable of all Connection Point Descriptions compatible with provided protocolGuid</returns>
        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid)
        {
            log.Debug("{");
            try
            {
                // Sits inside the try, so a missing connection is logged and answered with an
                // empty result instead of an exception.
                this.CheckConnection();

                if (this.NamingContexts.Count == 0)
                {
                    return new IConnectionPointDescription[0];
                }

                List<IConnectionPointDescription> result = new List<IConnectionPointDescription>();

                foreach (ContainerEntry container in this.namingContexts.ManagedDomains)
                {
                    string domainName = container.Path;

                    // Connection points live in a fixed container under cn=System of each managed
                    // domain; domains without that container are skipped.
                    string domainSystemContainer = AdParser.BuildDnS(@"cn=QuickConnect,cn=Torritix Software,cn=System", domainName);

                    if (AdsiUtility.DirectoryEntryExists(this.Binding, domainSystemContainer))
                    {
                        using (DirectoryEntry parentEntry = AdsiUtility.CreateDirectoryEntry(this.Binding, domainSystemContainer))
                        {
                            // One-level search for objects whose keywords contain the protocol
                            // GUID in braced "B" form, which is the bare keyword
                            // SaveConnectionPoint writes.
                            using (DirectorySearcher searcher = AdsiUtility.CreateDirectorySearcher(
                                parentEntry,
                                string.Format("(keywords={0})", protocolGuid.ToString("B")),
                                new[] {@"keywords"},
                                SearchScope.OneLevel))
                            {
                                using (SearchResultCollection results = searcher.FindAll())
                                {
                                    foreach (SearchResult searchResult in results)
                                    {
                                        string[] keywords = (AdsiUtility.GetValueForSearchResultProperty(searchResult, "keywords") as object[]).Cast<string>().ToArray();
                                        // Keyword names are matched case-insensitively, and each
                                        // field below takes the first value stored under its name.
                                        Dictionary<string, List<string>> kvs = ReadKeywordValues(keywords);

                                        ConnectionPointDescription r = new ConnectionPointDescription
                                        {
                                            ProtocolVersion = protocolGuid
                                        };

                                        if (kvs.ContainsKey("VERSION.CompanyName"))
                                        {
                                            r.CompanyName = kvs["VERSION.CompanyName"].FirstOrDefault();
                                        }

                                        if (kvs.ContainsKey("VERSION.ProductName"))
                                        {
                                            r.ProductName = kvs["VERSION.ProductName"].FirstOrDefault();
                                        }

                                        if (kvs.ContainsKey("VERSION.ProductVersion"))
                                        {
                                            r.ProductVersion = kvs["VERSION.ProductVersion"].FirstOrDefault();
                                        }

                                        // ID of the connector
                                        // It is used by QuickConnect service to distinguish different ConnectionPoint objects.
                                        // Store it in keywords attribute.
                                        if (kvs.ContainsKey("CONFIGURATION.CONNECTION_ID"))
                                        {
                                            // A malformed GUID here, or in the fields below,
                                            // throws and ends the whole enumeration with an empty
                                            // result, not just this object.
                                            r.ConnectionId = new Guid(kvs["CONFIGURATION.CONNECTION_ID"].FirstOrDefault());
                                        }

                                        if (kvs.ContainsKey("CONFIGURATION.SERVICE_DNS_Name"))
                                        {
                                            r.QuickConnectServiceDNSName = kvs["CONFIGURATION.SERVICE_DNS_Name"].FirstOrDefault();
                                        }

                                        if (kvs.ContainsKey("CONFIGURATION.SERVICE_URL"))
                                        {
                                            r.ServiceURL = kvs["CONFIGURATION.SERVICE_URL"].FirstOrDefault();
                                        }

                                        if (kvs.ContainsKey("LastUpdated"))
                                        {
                                            // Reads back the round-trip "O" format written by
                                            // SaveConnectionPoint, treating values without an
                                            // offset as UTC and returning UTC.
                                            r.LastUpdated = DateTime.Parse(kvs["LastUpdated"].FirstOrDefault(),
                                                                           DateTimeFormatInfo.InvariantInfo,
                                                                           DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                                        }

                                        if (kvs.ContainsKey("CONFIGURATION.REPLICATION.GROUP_ID"))
                                        {
                                            r.ReplicationGroupId = new Guid(kvs["CONFIGURATION.REPLICATION.GROUP_ID"].FirstOrDefault());
                                        }

                                        if (kvs.ContainsKey("CONFIGURATION.SERVICE_ID"))
                                        {
                                            r.ServiceId = new Guid(kvs["CONFIGURATION.SERVICE_ID"].FirstOrDefault());
                                        }

                                        if (kvs.ContainsKey("SITE"))
                                        {
                                            r.Site = kvs["SITE"].FirstOrDefault();
                                        }

                                        if (kvs.ContainsKey("CONFIGURATION.SUPPORTED_ACTION"))
                                        {
                                            // Supported actions are the only multi-valued field;
                                            // every stored value is kept in order.
                                            r.SupportedActions = kvs["CONFIGURATION.SUPPORTED_ACTION"].ToList();
                                        }

                                        if (kvs.ContainsKey("CONFIGURATION.UPDATE_PERIOD"))
                                        {
                                            int a = 0;
                                            // An unparsable period leaves 0.
                                            int.TryParse(kvs["CONFIGURATION.UPDATE_PERIOD"].FirstOrDefault(), out a);
                                            r.UpdatePeriod = a;
                                        }

                                        result.Add(r);
                                    }
                                }
                            }
                        }
                    }
                }                
                return result;
            }
            catch (System.Exception ex)
            {
                // Any failure discards results already collected from other domains.
                log.WarnException("Can't enumerate Connection Points", ex);
                return new IConnectionPointDescription[0];
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Saves connection point object according to data passed.
        /// Provided ConnectionPointDescription.ConnectionId points to CR being saved.
        /// </summary>
        /// <param name="connectionPointDescription">ConnectionPoint Description object</param>
        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            log.Debug("{");
            try
            {
                // Sits outside the inner try, so a missing connection propagates to the caller
                // after the finally block logs.
                this.CheckConnection();

                if (NamingContexts.Count == 0)
                {
                    return;
                }

                foreach (ContainerEntry container in this.namingContexts.ManagedDomains)
                {
                    // Each domain has its own try, so a failure in one domain is logged and the
                    // remaining domains are still written.
                    try
                    {
                        string dn = container.Path;

                        // first of all check if the connection point exists in the domain, if not -- create its path

                        string systemEntryDn = AdParser.BuildDnS("cn=System", dn);
                        string systemEntryTorritixQuickConnectDn = AdParser.BuildDnS("cn=QuickConnect,cn=Torritix Software,cn=System", dn);

                        // The object name depends only on the service DNS name and connection ID,
                        // so saving the same description again targets the same object.
                        string connectionPointName = ArsConnectorConfig.MakeConnectionPointName(
                            connectionPointDescription.QuickConnectServiceDNSName, 
                            connectionPointDescription.ConnectionId);

                        string connectionPointDn = AdParser.BuildDnS(
                            this.GetNamingAttributeForObjectType("serviceConnectionPoint"),
                            connectionPointName,
                            systemEntryTorritixQuickConnectDn);

                        if (!AdsiUtility.DirectoryEntryExists(this.Binding, connectionPointDn))
                        {
                            IList<PathDescriptionEntry> connectionPointPath = this.configuration.ConnectionPointPathDescription;
                            // The configured path description gets the connection point itself as
                            // its last step, so CreatePath builds the fixed containers and the
                            // object together under cn=System.
                            connectionPointPath.Add(new PathDescriptionEntry {Name = connectionPointName, ObjectType = "serviceConnectionPoint"});

                            Utils.CreatePath(this.bindingInfo, systemEntryDn, connectionPointPath, this.GetNamingAttributeForObjectType);
                        }

                        using (var cpEntry = AdsiUtility.CreateDirectoryEntry(this.Binding, connectionPointDn))
                        {
                            List<string> keywords = new List<string>();

                            keywords.Add(MakeKeyword("VERSION.CompanyName", connectionPointDescription.CompanyName));
                            // The "O" round-trip format keeps the offset so
                            // EnumerateConnectionPoints can parse it back exactly.
                            keywords.Add(MakeKeyword("LastUpdated", connectionPointDescription.LastUpdated.ToString(@"O")));
                            keywords.Add(MakeKeyword("VERSION.ProductName", connectionPointDescription.ProductName));
                            keywords.Add(MakeKeyword("VERSION.ProductVersion", connectionPointDescription.ProductVersion));

                            // ID of the connector
                            // It is used by QuickConnect service to distinguish different ConnectionPoint objects.
                            // Store it in keywords attribute.
                            keywords.Add(MakeKeyword("CONFIGURATION.CONNECTION_ID", connectionPointDescription.ConnectionId.ToString(@"B")));

                            keywords.Add(MakeKeyword("CONFIGURATION.SERVICE_DNS_Name", connectionPointDescription.QuickConnectServiceDNSName));
                            keywords.Add(MakeKeyword("CONFIGURATION.SERVICE_URL", connectionPointDescription.ServiceURL));
                            keywords.Add(MakeKeyword("CONFIGURATION.REPLICATION.GROUP_ID", connectionPointDescription.ReplicationGroupId.ToString(@"B")));
                            keywords.Add(MakeKeyword("CONFIGURATION.SERVICE_ID", connectionPointDescription.ServiceId.ToString(@"B")));
                            // A null or empty value produces "SITE:", which ReadKeywordValues does
                            // not match, so such a field reads back as absent.
                            keywords.Add(MakeKeyword("SITE", connectionPointDescription.Site));
                            keywords.Add(MakeKeyword("CONFIGURATION.UPDATE_PERIOD", connectionPointDescription.UpdatePeriod.ToString()));

                            // ProtocolVersion.
                            keywords.Add(connectionPointDescription.ProtocolVersion.ToString("B"));
                            
                            // SupportedActions.
                            foreach (string val in connectionPointDescription.SupportedActions)
                            {
                                // One keyword per action, all under the same name, so they read
                                // back as a list.
                                keywords.Add(MakeKeyword("CONFIGURATION.SUPPORTED_ACTION", val));
                            }
                            
                            // Assign collected keywords to the keyword attribute.
                            AdsiUtility.SetPropertyValues(cpEntry, "keywords", keywords);

                            // Controls are applied before CommitChanges so they accompany the
                            // write.
                            controlsStrategy.ApplyControls(cpEntry);

                            cpEntry.CommitChanges();
                        }
                    }
                    catch (Exception ex)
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

        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            log.Debug("{");
            try
            {
                this.CheckConnection();

                if (NamingContexts.Count == 0)
                {
                    return;
                }

                foreach (ContainerEntry container in this.namingContexts.ManagedDomains)
                {
                    try
                    {
                        string dn = container.Path;
                       
                        // Builds the same DN as SaveConnectionPoint, so a description deletes the
                        // object that saving it created.
                        string systemEntryTorritixQuickConnectDn = AdParser.BuildDnS("cn=QuickConnect,cn=Torritix Software,cn=System", dn);

                        string connectionPointName = ArsConnectorConfig.MakeConnectionPointName(connectionPointDescription.QuickConnectServiceDNSName, connectionPointDescription.ConnectionId);
                        string connectionPointDn = AdParser.BuildDnS(
                            this.GetNamingAttributeForObjectType("serviceConnectionPoint"),
                            connectionPointName,
                            systemEntryTorritixQuickConnectDn);

                        // Domains where the object does not exist are skipped quietly.
                        if (AdsiUtility.DirectoryEntryExists(this.Binding, connectionPointDn))
                        {
                            using (DirectoryEntry cpEntry = AdsiUtility.CreateDirectoryEntry(this.Binding, connectionPointDn))
                            {
                                controlsStrategy.ApplyControls(cpEntry);

                                // DeleteTree removes the object together with anything beneath it.
                                cpEntry.DeleteTree();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one domain is logged and deletion continues in the other
                        // domains.
                        log.ErrorException("Can't delete Connection Point", ex);
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Groups keyword values by name, keeping repeats in input order. Null, empty and
        /// non-matching strings are skipped, so ["SITE:x", "site:y", "{guid}"] gives one entry
        /// "SITE" with values x and y.
        /// </summary>
        private static Dictionary<string, List<string>> ReadKeywordValues(string[] keywords)
        {
            // Ignore case.

            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (string s in keywords)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    Match m = keywordRegex.Match(s);
                    if (m.Success)
                    {
                        string name = m.Groups["name"].Value;
                        List<string> values;
                        if (!result.TryGetValue(name, out values))
                        {
                            values = new List<string>();
                            result.Add(name, values);
                        }
                        values.Add(m.Groups["value"].Value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A null value formats as empty text, giving "name:".
        /// </summary>
        private static string MakeKeyword(string name, string value)
        {
            return string.Format(keywordPattern, name, value);
        }
        #endregion
    }
}
