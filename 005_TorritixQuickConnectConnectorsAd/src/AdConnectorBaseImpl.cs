namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.Connectors.AdConnectorBase.MoveObjectStrategies;
    using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies;
    using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector;
    using IObjectCreationStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies.IObjectCreationStrategy;
    using IMoveObjectStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies.IMoveObjectStrategy;
    using ResolveObjectReferenceStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.ResolveObjectReferenceStrategy;
    using UpdateObjectReferenceStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.UpdateObjectReferenceStrategy;
    using CommonUpdateObjectReferenceStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.CommonUpdateObjectReferenceStrategy;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
    using Interop.ActiveDs;
    using NLog;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Torritix.ValbeRia.Common.Collections;
    using model = Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Base class with common implementation of the AD connector.
    /// </summary>
    public abstract class AdConnectorBaseImpl :
        model.IConnect,
        model.IImport,
        model.IExport,
        model.IBrowse,
        model.ISchema,
        model.IObjectReferenceAttributesSupport
    {
        /// <summary>
        /// Logger for the class.
        /// </summary>
        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The cached class schema information.
        /// </summary>
        /// <remarks>
        /// The key of the dictionary is the class name.
        /// </remarks>
        private Dictionary<string, AdClassSchemaDefinition> schema;

        /// <summary>
        /// Auxiliary cache.
        /// </summary>
        /// <remarks>
        /// The cache is necessary because it is only one way to retrieve
        /// available objectClasses for a specified naming attribute.
        /// </remarks>
        private Dictionary<string, string> namingAttributesCache =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Determines whether the connector supports delta import or not.
        /// </summary>
        private bool? supportsDeltaImport = null;

        /// <summary>
        /// Number of records per search request.
        /// </summary>
        private int searchPageSize = 1000;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdConnectorBaseImpl" /> class.
        /// </summary>
        public AdConnectorBaseImpl()
        {
        }

        #region Abstract members

        /// <summary>
        /// Gets the naming contexts of the connected directory.
        /// </summary>
        protected abstract INamingContexts NamingContexts
        {
            get;
        }

        /// <summary>
        /// Gets a binding for the readonly access to the specified DN.
        /// </summary>
        /// <param name="dn">The DN to get a binding for reading.</param>
        /// <returns>The <see cref="BindingInfo"/> for the readonly access, or <c>null</c> if it can not be made.</returns>
        protected abstract BindingInfo GetReadOnlyBinding(string dn);

        /// <summary>
        /// Gets a binding for the read-write access to the specified DN.
        /// </summary>
        /// <param name="dn">The DN to get a binding for reading and writing.</param>
        /// <returns>The <see cref="BindingInfo"/> for the read-write access, or <c>null</c> if it can not be made.</returns>
        protected abstract BindingInfo GetReadWriteBinding(string dn);

        /// <summary>
        /// Gets the default binding.
        /// </summary>
        /// <returns>The default <see cref="BindingInfo"/>, or <c>null</c> if it can not be made.</returns>
        protected abstract BindingInfo GetDefaultBinding();

        /// <summary>
        /// Checks that the connection to the directory service has been established.
        /// </summary>
        protected abstract void CheckConnection();

        #endregion // Abstract members

        #region Protected properties

        /// <summary>
        /// Gets or sets the number of records to return per search request.
        /// </summary>
        protected int SearchPageSize
        {
            get
            {
                return this.searchPageSize;
            }

            set
            {
                this.searchPageSize = value;
            }
        }

        #endregion // Protected properties

        #region Protected methods to search DirectoryEntryes

        /// <summary>
        /// Converts <see cref="DirectoryEntry"/> to <see cref="ContainerEntry"/>.
        /// </summary>
        /// <param name="entry">The entry to convert.</param>
        /// <returns>
        /// The <see cref="ContainerEntry"/> that corresponds to the provided <see cref="DirectoryEntry"/>.
        /// </returns>
        protected ContainerEntry DirectoryEntryAsContainerEntry(DirectoryEntry entry)
        {
            return DirectoryEntryAsContainerEntry(entry, false);
        }

        /// <summary>
        /// Converts <see cref="DirectoryEntry"/> to root <see cref="ContainerEntry"/>.
        /// </summary>
        /// <param name="entry">The entry to convert.</param>
        /// <returns>
        /// The <see cref="ContainerEntry"/> that corresponds to the provided <see cref="DirectoryEntry"/>.
        /// </returns>
        protected ContainerEntry RootDirectoryEntryAsContainerEntry(DirectoryEntry entry)
        {
            return DirectoryEntryAsContainerEntry(entry, true);
        }

        /// <summary>
        /// Converts result of search operation to a IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </summary>
        /// <param name="searcher">The searcher.</param>
        /// <returns>
        /// The IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </returns>
        protected IEnumerable<ContainerEntry> SearchContainers(DirectorySearcher searcher)
        {
            return Search(searcher, false, null);
        }

        /// <summary>
        /// Converts result of search operation to a IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </summary>
        /// <param name="searcher">The searcher.</param>
        /// <param name="attributeToRetrieveDisplayName">Attribute to retrieve the display name from <see cref="SearchResult"/>.</param>
        /// <returns>
        /// The IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </returns>
        protected IEnumerable<ContainerEntry> SearchContainers(DirectorySearcher searcher, string attributeToRetrieveDisplayName)
        {
            return Search(searcher, false, attributeToRetrieveDisplayName);
        }

        /// <summary>
        /// Converts result of search operation to a IEnumerable collection of root <see cref="ContainerEntry"/> object.
        /// </summary>
        /// <param name="searcher">The searcher.</param>
        /// <returns>
        /// The IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </returns>
        protected IEnumerable<ContainerEntry> SearchRootContainers(DirectorySearcher searcher)
        {
            return Search(searcher, true, null);
        }

        /// <summary>
        /// Converts result of search operation to a IEnumerable collection of ofroot <see cref="ContainerEntry"/> object.
        /// </summary>
        /// <param name="searcher">The searcher.</param>
        /// <param name="attributeToRetrieveDisplayName">Attribute to retrieve the display name from <see cref="SearchResult"/>.</param>
        /// <returns>
        /// The IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </returns>
        protected IEnumerable<ContainerEntry> SearchRootContainers(DirectorySearcher searcher, string attributeToRetrieveDisplayName)
        {
            return Search(searcher, true, attributeToRetrieveDisplayName);
        }

        /// <summary>
        /// Converts <see cref="DirectoryEntry"/> to <see cref="ContainerEntry"/>.
        /// </summary>
        /// <param name="entry">The entry to convert.</param>
        /// <param name="isRootNode">Determines whether the entry is returned as a root container.</param>
        /// <returns>
        /// The <see cref="ContainerEntry"/> that corresponds to the provided <see cref="DirectoryEntry"/>.
        /// </returns>
        private ContainerEntry DirectoryEntryAsContainerEntry(DirectoryEntry entry, bool isRootNode)
        {
            ContainerEntry container = new ContainerEntry();

            // The DN the entry is bound at where the directory keeps no distinguishedName attribute
            // (an LDAP server names it entryDN, an operational attribute that is not loaded here).
            string dn = entry.Properties["distinguishedName"].Value as string ?? AdParser.GetDnForAdsPathS(entry.Path);

            container.Path = dn;
            container.Id = isRootNode ?
                Utils.MakeRootContainerEntryId(entry.GetGuid(), dn) :
                Utils.MakeContainerEntryId(entry.GetGuid(), dn, this.NamingContexts.GetNearestNamingContext);

            // A null or empty DN leaves DisplayName unset instead of failing to parse.
            if (!string.IsNullOrEmpty(container.Path))
            {
                container.DisplayName = AdParser.GetNameForDnS(container.Path);
            }

            container.ObjectType = entry.SchemaClassName;

            // Root nodes have no parent within the browse tree, so no parent path is computed for
            // them.
            if (!isRootNode)
            {
                container.ParentPrintablePath = AdParser.GetCanonicalNameForDnS(AdParser.GetParentDnForDnS(container.Path));
            }

            if (entry.Properties.Contains("description"))
            {
                container.Description = entry.Properties["description"].Value as string;
            }

            return container;
        }

        /// <summary>
        /// Converts result of search operation to a IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </summary>
        /// <param name="searcher">The searcher.</param>
        /// <param name="returnAsRootNodes">Determines whether the found entries are returned as root containers.</param>
        /// <param name="attributeToRetrieveDisplayName">Attribute to retrieve the display name from <see cref="SearchResult"/>.</param>
        /// <returns>
        /// The IEnumerable collection of <see cref="ContainerEntry"/> object.
        /// </returns>
        private IEnumerable<ContainerEntry> Search(DirectorySearcher searcher, bool returnAsRootNodes, string attributeToRetrieveDisplayName)
        {
            // These attributes are added if missing, because the conversion below reads objectGUID.
            // Where the directory has none, or returns it as text (Mono), the entry's GUID is read.
            if (!searcher.PropertiesToLoad.Contains("objectClass"))
            {
                searcher.PropertiesToLoad.Add("objectClass");
            }

            if (!searcher.PropertiesToLoad.Contains("objectGUID"))
            {
                searcher.PropertiesToLoad.Add("objectGUID");
            }

            if (!searcher.PropertiesToLoad.Contains("description"))
            {
                searcher.PropertiesToLoad.Add("description");
            }

            if (attributeToRetrieveDisplayName != null &&
                !searcher.PropertiesToLoad.Contains(attributeToRetrieveDisplayName))
            {
                searcher.PropertiesToLoad.Add(attributeToRetrieveDisplayName);
            }

            searcher.PageSize = this.SearchPageSize;
            // Turning off caching, together with paging, keeps memory bounded when many results
            // are returned.
            searcher.CacheResults = false;

            using (SearchResultCollection searchResults = searcher.FindAll())
            {
                foreach (SearchResult result in searchResults)
                {
                    ContainerEntry node = new ContainerEntry();

                    string nodeDn = AdParser.GetDnForAdsPathS(result.Path);
                    byte[] guidBytes = result.Properties.Contains("objectGUID") ? result.Properties["objectGUID"][0] as byte[] : null;
                    Guid nodeGuid = guidBytes != null ? new Guid(guidBytes) : result.GetDirectoryEntry().GetGuid();

                    node.Path = nodeDn;
                    node.Id = returnAsRootNodes ?
                        Utils.MakeRootContainerEntryId(nodeGuid, nodeDn) :
                        Utils.MakeContainerEntryId(nodeGuid, nodeDn, this.NamingContexts.GetNearestNamingContext);

                    // If the requested display attribute is missing on a result, the first RDN
                    // value of the DN is used instead.
                    if (attributeToRetrieveDisplayName != null &&
                        result.Properties.Contains(attributeToRetrieveDisplayName))
                    {
                        node.DisplayName = result.Properties[attributeToRetrieveDisplayName][0] as string;
                    }
                    else
                    {
                        node.DisplayName = AdParser.GetNameForDnS(node.Path);
                    }

                    // objectClass values run from the most general class to the most specific one,
                    // so the last value is the concrete type.
                    if (result.Properties.Contains("objectClass"))
                    {
                        // The most specific class is the last one
                        node.ObjectType = result.Properties["objectClass"][result.Properties["objectClass"].Count - 1] as string;
                    }

                    if (!returnAsRootNodes)
                    {
                        node.ParentPrintablePath = AdParser.GetCanonicalNameForDnS(AdParser.GetParentDnForDnS(node.Path));
                    }

                    if (result.Properties.Contains("description"))
                    {
                        node.Description = result.Properties["description"][0] as string;
                    }

                    yield return node;
                }
            }
        }

        #endregion // Protected methods for the operations

        #region Protected methods

        /// <summary>
        /// Gets a binding for the readonly access to the specified DN and checks it.
        /// </summary>
        /// <param name="dn">The DN to get a binding for reading.</param>
        /// <returns>The <see cref="BindingInfo"/> for the readonly access to the specified DN.</returns>
        /// <exception cref="AdConnectorBaseException">Can not make a binding for the specified DN.</exception>
        protected virtual BindingInfo CheckReadOnlyBinding(string dn)
        {
            // Get the binding for the specified DN
            BindingInfo binding = this.GetReadOnlyBinding(dn);

            if (binding == null)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotMakeBindingForDn,
                    AdParser.GetNameForDnS(dn), AdParser.GetDomainDnsNameS(dn)));
            }

            return binding;
        }

        /// <summary>
        /// Gets a binding for the read-write access to the specified DN and checks it.
        /// </summary>
        /// <param name="dn">The DN to get a binding for reading and writing.</param>
        /// <returns>The <see cref="BindingInfo"/> for the read-write access to the specified DN.</returns>
        /// <exception cref="AdConnectorBaseException">Can not make a binding for the specified DN.</exception>
        protected virtual BindingInfo CheckReadWriteBinding(string dn)
        {
            // Get the binding for the specified path
            BindingInfo binding = this.GetReadWriteBinding(dn);

            if (binding == null)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotMakeBindingForDn,
                    AdParser.GetNameForDnS(dn), AdParser.GetDomainDnsNameS(dn)));
            }

            return binding;
        }

        /// <summary>
        /// Gets the default binding and checks it.
        /// </summary>
        /// <returns>The default <see cref="BindingInfo"/>.</returns>
        /// <exception cref="AdConnectorBaseException">Can not make the default binding.</exception>
        protected virtual BindingInfo CheckDefaultBinding()
        {
            // Get the binding for the specified path
            BindingInfo binding = this.GetDefaultBinding();

            if (binding == null)
            {
                throw new AdConnectorBaseException(ErrorStrings.CanNotMakeDefaultBinding);
            }

            return binding;
        }

        #endregion // Protected methods

        #region IConnect interface implementation

        /// <summary>
        /// Connects to the directory service with specified parameters.
        /// </summary>
        /// <param name="connectionParameters">Parameters of the connection.</param>
        public abstract void Connect(IConnectionParameterCollection connectionParameters);

        /// <summary>
        /// Determines whether the connection to the directory service has been established or not.
        /// </summary>
        /// <returns><c>true</c> if connection has been established; otherwise, <c>false</c>.</returns>
        public abstract bool IsConnected();

        /// <summary>
        /// Closes the connection with the directory service.
        /// </summary>
        public virtual void Disconnect()
        {
            // Clearing the schema cache makes the next connection reload it, possibly from another
            // directory. The naming-attribute cache and the delta-import flag are not cleared.
            this.schema = null;
        }

        #endregion IConnect interface implementation

        #region IImport interface implementation

        /// <summary>
        /// Gets the additional scope for the naming context.
        /// </summary>
        /// <param name="allScopeConfiguration">List of all scope.</param>
        /// <param name="namingContext">The specific naming context.</param>
        /// <param name="isImportNeeded">Returns a value indicating import is needed or not.</param>
        /// <returns>List with scope belonging to the specified naming context.</returns>
        protected virtual IList<ScopeEntry> GetScopeForNamingContext(
            IList<ScopeEntry> allScopeConfiguration, model.ContainerEntry namingContext, out bool isImportNeeded)
        {
            List<ScopeEntry> namingContextScope = new List<ScopeEntry>();

            // Add call naming context if scope is empty
            if (allScopeConfiguration.Count == 0)
            {
                namingContextScope.Add(new ScopeEntry(namingContext, ScopeEntryType.Include));
            }

            foreach (ScopeEntry scopeEntry in allScopeConfiguration)
            {
                // If we have a forest add those entries which are hosted by
                // the naming context
                bool addScopeEntry = true;

                // Filtering by naming context is needed only when there are several naming
                // contexts. With a single one, every scope entry belongs to it, so all entries are
                // kept.
                if (this.NamingContexts.Count > 1)
                {
                    model.ContainerEntry nearestNamingContext = this.NamingContexts.GetNearestNamingContext(scopeEntry.Container.Path);

                    // A scope entry whose path maps to no known naming context is dropped, so it
                    // is never imported.
                    if (nearestNamingContext == null ||
                        !namingContext.Id.Equals(nearestNamingContext.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        addScopeEntry = false;
                    }
                }

                if (addScopeEntry)
                {
                    namingContextScope.Add(scopeEntry);
                }
            }

            isImportNeeded = false;

            // An import is needed only if at least one Include remains. A scope made up only of
            // Excludes for this naming context imports nothing.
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
        /// Gets the filter for the specified object type.
        /// </summary>
        /// <param name="objectType">Name of the object type.</param>
        /// <returns>The filter for the objects of the specified object type.</returns>
        protected virtual LdapFilter GetFilterForObjectType(string objectType)
        {
            return LdapFilter.CreateComparison("objectClass", LdapFilterOperator.EqualsTo, objectType);
        }

        /// <summary>
        /// Gets the ldap filter for the specified naming context.
        /// </summary>
        /// <param name="bindingInfo">The binding to the naming context.</param>
        /// <param name="context">The import context containing import cookie of the last import run.</param>
        /// <param name="namingContext">The naming context.</param>
        /// <param name="currentImportRunCookie">The updated import cookie with changes of the current import run.</param>
        /// <returns>The ldap filter.</returns>
        protected virtual LdapFilter GetFilterForNamingContext(BindingInfo bindingInfo,
            ImportContext context, model.ContainerEntry namingContext,
            ref string currentImportRunCookie)
        {
            LdapFilter result = this.GetFilterForObjectType(context.ObjectType);

            // Update current cookie
            LdapImportCookie currentCookie =
                (currentImportRunCookie == null) ?
                new LdapImportCookie() :
                XmlTools.CreateFromXmlString<LdapImportCookie>(currentImportRunCookie);

            // The current USN is read before the search runs. Any change committed during the
            // search is then picked up again by the next run instead of being lost.
            DcCookie currentDcCookie = this.GetDomainDcImportCookie(bindingInfo);

            // Without delta import support there is no cookie: every run imports all objects.
            if (currentDcCookie == null)
            {
                return result;
            }

            // A naming context may be reached through several domain controllers, so its cookie
            // keeps one USN per LDAP server. USNs are local to each controller and cannot be
            // compared across servers.
            if (currentCookie.Contains(namingContext.Path))
            {
                currentCookie[namingContext.Path].AddDcCookie(currentDcCookie);
            }
            else
            {
                currentCookie.Add(new DomainImportCookie(namingContext.Path, new[] { currentDcCookie }));
            }

            currentImportRunCookie = XmlTools.GetXmlRepresentation((System.Xml.Serialization.IXmlSerializable)currentCookie);
            log.Debug("currentCookie={0}", currentImportRunCookie);

            // Apply import cookie if any
            if (!string.IsNullOrEmpty(context.ImportCookie))
            {
                LdapImportCookie importCookie = XmlTools.CreateFromXmlString<LdapImportCookie>(context.ImportCookie);

                if (importCookie.Contains(namingContext.Path))
                {
                    DomainImportCookie domainCoolie = importCookie[namingContext.Path];
                    // The stored USN is used only when it came from the same controller as the
                    // current binding. Otherwise the filter stays unrestricted, and a full import
                    // is done for that naming context.
                    DcCookie dcCookie = domainCoolie.GetDcCookie(currentDcCookie.LdapServer);

                    if (dcCookie != null)
                    {
                        // Objects changed after the stored USN: with a stored Usn of 100 the server
                        // is asked for objects with uSNChanged of 101 or more.
                        LdapFilter lastRunCookieFilter = LdapFilter.CreateComparison("uSNChanged",
                                                                                     LdapFilterOperator.GreaterOrEqual,
                                                                                     (dcCookie.Usn + 1).ToString());

                        lastRunCookieFilter =
                            LdapFilter.CreateComposite(LdapFilterOperator.And,
                                                     result,
                                                     lastRunCookieFilter);
                        result = lastRunCookieFilter;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Does additional preparation of the DN of the imported object.
        /// </summary>
        /// <param name="dn">The DN of the imported object.</param>
        /// <returns>Prepared DN of the imported object.</returns>
        protected virtual string PrepareImportedObjectDn(string dn)
        {
            // Nothing special by default
            return dn;
        }

        /// <summary>
        /// Gets the imported objects.
        /// </summary>
        /// <param name="context">The Import Context.</param>
        /// <returns>
        /// The list of the imported objects with the <see cref="BindingInfo"/> specific for each imported object and naming context.
        /// </returns>
        protected virtual IEnumerable<Tuple<SystemEntry, model.ContainerEntry, BindingInfo>> GetImportedObjectsWithContext(ImportContext context)
        {
            this.CheckConnection();

            string currentImportRunCookie = null;

            foreach (model.ContainerEntry namingContext in this.NamingContexts.GetAllNamingContexts())
            {
                bool isImportNeeded;

                var namingContextScope = this.GetScopeForNamingContext(context.ScopeConfiguration, namingContext, out isImportNeeded);

                if (isImportNeeded)
                {
                    // Get the binding for the specified path
                    BindingInfo bindingInfo = this.CheckReadOnlyBinding(namingContext.Path);

                    // Add additional filter parameters if necessary for import cookie support
                    LdapFilter ldapFilter = this.GetFilterForNamingContext(bindingInfo, context, namingContext, ref currentImportRunCookie);

                    foreach (var entry in this.ImportFromNamingContext(
                        bindingInfo, context.ObjectType, context.AttributesToLoad,
                        namingContextScope,
                        ldapFilter, namingContext))
                    {
                        yield return Tuple.Create(entry, namingContext, bindingInfo);
                    }
                }
            }

            // This assignment runs only when the caller enumerates the iterator to the end. If the
            // caller stops early or an exception is thrown, the previous cookie stays in place.
            context.ImportCookie = currentImportRunCookie;
        }

        /// <summary>
        /// Gets the objects reimported with specified binding.
        /// </summary>
        /// <param name="objectToReimport">Description of the object to reimport or refresh.</param>
        /// <param name="attributesToLoad">Names of the attributes to be returned.</param>
        /// <returns>The context of the reimported object, or <c>null</c> if the object is not found.</returns>
        protected virtual Tuple<SystemEntry, BindingInfo> GetReimportedObjectWithContext(
            SystemEntry objectToReimport,
            model.QcAttributeNameCollection attributesToLoad)
        {
            if (objectToReimport == null)
            {
                throw new ArgumentNullException("objectToReimport");
            }

            // At least one of the two identifiers is needed; the path is tried first.
            if (string.IsNullOrEmpty(objectToReimport.Path) &&
                !objectToReimport.Attributes.Contains("objectGUID"))
            {
                throw new InvalidOperationException("The 'objectToReimport' parameter does not contain required data. The required data: SystemEntry.Path property or 'objectGuid' attribute value.");
            }

            // If the path is specified try to get the object
            if (!string.IsNullOrEmpty(objectToReimport.Path))
            {
                try
                {
                    // Get the binding for the specified path
                    BindingInfo binding = this.GetReadOnlyBinding(objectToReimport.Path);
                    // If no binding is available for the path, control falls through to the GUID
                    // lookup without raising an error.
                    if (binding != null)
                    {
                        using (DirectoryEntry de = AdsiUtility.CreateDirectoryEntry(binding, objectToReimport.Path))
                        {
                            // Create the system entry for the directory entry
                            return Tuple.Create(
                                Utils.MakeSystemEntryForDirectoryEntry(objectToReimport.ObjectType, objectToReimport.Path, de, attributesToLoad), binding);
                        }
                    }
                }
                catch (COMException ex)
                {
                    // Only "object not found" codes are swallowed. The first lookup then falls
                    // through to the objectGUID lookup, or to returning null. Any other COM error
                    // is rethrown.
                    if (ex.ErrorCode != unchecked((int)0x80072030) /* ERROR_DS_NO_SUCH_OBJECT */
                        && ex.ErrorCode != unchecked((int)0x8007208D) /* ERROR_DS_OBJ_NOT_FOUND */
                        && ex.ErrorCode != unchecked((int)0x80041069))
                    {
                        // Rethrow unless the object was not found
                        throw;
                    }
                }
            }

            // If objectGuid is specified then try to find the object in domains or UPN based forest root
            if (objectToReimport.Attributes.Contains("objectGUID"))
            {
                Guid objectGuid = objectToReimport.Attributes.GetGuidValue("objectGUID");

                // Exists if objectGuid attribute value is invalid
                if (objectGuid == Guid.Empty)
                {
                    throw new InvalidOperationException("The format of 'objectGuid' attribute value is invalid.");
                }

                try
                {
                    // This uses the path-based binding even when the path is empty, as in a
                    // GUID-only request. What that returns for an empty DN is up to the derived
                    // class. A null result is passed straight to CreateDirectoryEntry.
                    BindingInfo binding = this.GetReadOnlyBinding(objectToReimport.Path);

                    // Try to get the object from the domain where the objectGuid comes from
                    using (DirectoryEntry de = AdsiUtility.CreateDirectoryEntry(
                        binding,
                        AdParser.GetDnForObjectGuidS(objectGuid)))
                    {
                        // The current DN is read back from the directory, because the object may
                        // have moved since the stored path was recorded (the DN it is bound at where
                        // the directory keeps no distinguishedName attribute).
                        string dn = de.Properties["distinguishedName"].Value as string ?? AdParser.GetDnForAdsPathS(de.Path);

                        // Create the system entry for the directory entry
                        return Tuple.Create(
                            Utils.MakeSystemEntryForDirectoryEntry(objectToReimport.ObjectType, dn, de, attributesToLoad), binding);
                    }
                }
                catch (COMException ex)
                {
                    if (ex.ErrorCode != unchecked((int)0x80072030) /* ERROR_DS_NO_SUCH_OBJECT */
                        && ex.ErrorCode != unchecked((int)0x8007208D) /* ERROR_DS_OBJ_NOT_FOUND */
                        && ex.ErrorCode != unchecked((int)0x80041069))
                    {
                        // Rethrow unless the object was not found
                        throw;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the imported objects.
        /// </summary>
        /// <param name="context">The Import Context.</param>
        /// <returns>The list of the imported objects.</returns>
        public virtual IEnumerable<SystemEntry> Import(model.ImportContext context)
        {
            return this.GetImportedObjectsWithContext(context).Select(o => o.Item1);
        }

        #endregion IImport interface implementation

        #region IExport interface implementation

        /// <summary>
        /// Gets the naming attribute that is used for the specified object type.
        /// </summary>
        /// <param name="objectType">The object type.</param>
        /// <returns>The naming attribute that is used for the specified object type.</returns>
        protected virtual string GetNamingAttributeForObjectType(string objectType)
        {
            string namingAttribute = null;

            if (!this.namingAttributesCache.TryGetValue(objectType, out namingAttribute))
            {
                try
                {
                    using (DirectoryEntry schemaEntry = AdsiUtility.CreateDirectoryEntry(this.CheckDefaultBinding(), "schema/" + objectType))
                    {
                        // Try to retrieve the naming attributes list
                        IADsClass adsClass = schemaEntry.GetNativeObject() as IADsClass;

                        if (adsClass != null)
                        {
                            // And use the first one of them
                            var naming = Utils.ConvertFromStringArrayOrSingleStringToIList(adsClass.NamingProperties);

                            if (naming.Count > 0)
                            {
                                // And use the first one
                                namingAttribute = naming[0];
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unknown class, is logged at debug level only, and
                    // the caller receives null.
                    log.DebugException(string.Empty, ex);
                }

                // The cache is copied and then swapped instead of being mutated in place. A reader
                // holding the old dictionary never sees it change mid-lookup.
                Dictionary<string, string> newCache = new Dictionary<string, string>(this.namingAttributesCache, this.namingAttributesCache.Comparer);
                // A null result is cached too, including after a swallowed exception. The schema
                // is then not queried again for that type.
                newCache[objectType] = namingAttribute;
                this.namingAttributesCache = newCache;
            }

            return namingAttribute;
        }

        /// <summary>
        /// Gets an instance of the strategy to create objects.
        /// </summary>
        /// <param name="objectType">Type of the object to be created.</param>
        /// <returns>The instance of the strategy to create objects.</returns>
        protected virtual IObjectCreationStrategy GetObjectCreationStrategy(string objectType)
        {
            return new CommonObjectCreationStrategy();
        }

        /// <summary>
        /// Gets an instance of the strategy to move or rename objects.
        /// </summary>
        /// <returns>The instance of the strategy to move or rename objects.</returns>
        protected virtual IMoveObjectStrategy GetMoveObjectStrategy()
        {
            return new CommonMoveObjectStrategy();
        }

        /// <summary>
        /// Gets an instance of the strategy to modify objects.
        /// </summary>
        /// <param name="objectType">Type of the object to be modified.</param>
        /// <returns>The instance of the strategy to modify objects.</returns>
        protected virtual Connectors.AdsiConnector.ModificationObjectStrategies.IObjectModificationStrategy GetObjectModificationStrategy(string objectType)
        {
            return new Connectors.AdsiConnector.ModificationObjectStrategies.CommonObjectModificationStrategy();
        }

        /// <summary>
        /// Creates a new object in the directory.
        /// </summary>
        /// <param name="request">The create request.</param>
        /// <param name="attributesToLoad">Names of the attributes to be returned.</param>
        /// <returns>
        /// The information of the created object.
        /// </returns>
        public virtual SystemEntry Create(ICreateRequest request, model.QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                this.CheckConnection();

                string namingAttribute = this.GetNamingAttributeForObjectType(request.ObjectType);

                var objectCreationStrategy = this.GetObjectCreationStrategy(request.ObjectType);

                // The alternative-names strategy wraps the chosen strategy, so any overridden
                // creation behaviour still applies.
                if (request.AlternativeNames.Count > 0)
                {
                    objectCreationStrategy = new ObjectCreationWithAlternativeNamesStrategy(objectCreationStrategy, request.AlternativeNames);
                }

                return objectCreationStrategy.CreateObject(
                    this.CheckReadWriteBinding(request.ParentPath), request.ObjectType,
                    request.ParentPath, request.Name, request.Attributes, namingAttribute,
                    attributesToLoad);
            }
            catch (System.ApplicationException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotCreateObject, request.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotCreateObject, request.Name), ex);
            }
        }

        /// <summary>
        /// Modifies the object with the specified DN in the directory.
        /// </summary>
        /// <param name="targetObject">The object to modify.</param>
        /// <param name="request">The modify request.</param>
        /// <param name="attributesToLoad">Names of the attributes to be returned.</param>
        /// <returns>
        /// The information of the modified object.
        /// </returns>
        public virtual SystemEntry Modify(SystemEntry targetObject, IModifyAttributesRequest request, model.QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                this.CheckConnection();

                var objectModificationStrategy = this.GetObjectModificationStrategy(targetObject.ObjectType);

                return objectModificationStrategy.ModifyObject(
                    this.CheckReadWriteBinding(targetObject.Path), targetObject,
                    request.Attributes, attributesToLoad);
            }
            catch (System.ApplicationException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotModifyObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotModifyObject, targetObject.Name), ex);
            }
        }

        /// <summary>
        /// Moves the object specific by the Source Distinguished Name.
        /// </summary>
        /// <param name="targetObject">The object to move.</param>
        /// <param name="request">The move request.</param>
        /// <param name="attributesToLoad">Names of the attributes to be returned.</param>
        /// <returns>
        /// The information of the moved object.
        /// </returns>
        /// <exception cref="AdConnectorBaseException">If conversion of attribute value is imposssible.</exception>
        public virtual SystemEntry Move(SystemEntry targetObject, IMoveRequest request, model.QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                this.CheckConnection();

                string newParentPath = request.ParentPath;

                // A move keeps the current name and changes only the parent.
                string newName = targetObject.Name;

                var moveObjectStrategy = this.GetMoveObjectStrategy();

                return moveObjectStrategy.MoveObject(
                    this.CheckReadWriteBinding(targetObject.Path), targetObject,
                    newParentPath, newName, attributesToLoad);
            }
            catch (System.ApplicationException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex);
            }
        }

        /// <summary>
        /// Renames the object.
        /// </summary>
        /// <param name="targetObject">The object to rename.</param>
        /// <param name="request">The rename request.</param>
        /// <param name="attributesToLoad">Names of the attributes to be returned.</param>
        /// <returns>
        /// The information of the renamed object.
        /// </returns>
        /// <exception cref="AdConnectorBaseException">If conversion of attribute value is imposssible.</exception>
        public virtual SystemEntry Rename(SystemEntry targetObject, IRenameRequest request,
            model.QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                this.CheckConnection();

                // A rename keeps the current parent and changes only the name. Both operations go
                // through the same move strategy.
                string newParentDn = targetObject.ParentPath;

                string newName = request.Name;

                var moveObjectStrategy = this.GetMoveObjectStrategy();

                if (request.AlternativeNames.Count > 0)
                {
                    moveObjectStrategy = new MoveObjectWithAlternativeNamesStrategy(
                        moveObjectStrategy, request.AlternativeNames);
                }

                return moveObjectStrategy.MoveObject(
                    this.CheckReadWriteBinding(targetObject.Path), targetObject,
                    newParentDn, newName, attributesToLoad);
            }
            catch (System.ApplicationException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex);
            }
        }

        /// <summary>
        /// Deletes the object.
        /// </summary>
        /// <param name="targetObject">The object to delete.</param>
        /// <exception cref="AdConnectorBaseException">Other exception depending on directory server error code.</exception>
        public virtual void Delete(SystemEntry targetObject)
        {
            try
            {
                this.CheckConnection();

                using (DirectoryEntry deleteEntry =
                    AdsiUtility.CreateDirectoryEntry(
                        this.CheckReadWriteBinding(targetObject.Path), targetObject.Path))
                {
                    // See http://msdn.microsoft.com/en-us/library/windows/desktop/aa772300(v=vs.85).aspx
                    deleteEntry.DeleteTree();
                }
            }
            catch (System.ApplicationException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotDeleteObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotDeleteObject, targetObject.Name), ex);
            }
        }

        #endregion IExport interface implementation

        #region IBrowse interface implementation

        /// <summary>
        /// Gets the filter for those object we consider as containers.
        /// </summary>
        /// <returns>The filter.</returns>
        protected virtual LdapFilter GetBrowseFilter()
        {
            // All objets have objectClass present
            return LdapFilter.CreatePresent("objectClass");
        }

        /// <summary>
        /// Determines whether possibleChildDn is a child entry of parentDn.
        /// </summary>
        /// <param name="parentDn">Distinguished name of the specified container.</param>
        /// <param name="possibleChildDn">Distinguished name of the entry to check.</param>
        /// <returns><c>true</c> if possibleChildDn is child of the specified container; otherwise, <c>false</c>.</returns>
        protected virtual bool IsParent(string parentDn, string possibleChildDn)
        {
            // A parent must be strictly shorter than the child. Equal DNs are therefore not
            // treated as parent and child.
            if (parentDn.Length >= possibleChildDn.Length)
            {
                return false;
            }

            // This compares the tail of the child DN with the whole parent DN, ignoring case. For
            // example, "CN=a,DC=x" ends with "DC=x". This holds for any descendant, not only
            // direct children, and it is a raw string suffix match.
            if (string.Compare(
                parentDn, 0,
                possibleChildDn, possibleChildDn.Length - parentDn.Length,
                parentDn.Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            // In a forest, a child DN can share a suffix with a parent in another naming context,
            // such as a child domain under its parent domain. Such pairs are rejected.
            if (this.NamingContexts.Count > 1)
            {
                // Check if parents are in the same naming context
                var parentNamingContext = this.NamingContexts.GetNearestNamingContext(parentDn);
                var possibleChildNamingContext = this.NamingContexts.GetNearestNamingContext(possibleChildDn);

                if (parentNamingContext == null
                    || possibleChildNamingContext == null
                    || !parentNamingContext.Id.Equals(
                           possibleChildNamingContext.Id, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the container corresponding to the Container ID.
        /// </summary>
        /// <param name="containerId">The container id.</param>
        /// <returns>The browse container object with the information corresponding to the specified Container ID.</returns>
        /// <exception cref="AdConnectorBaseException">If the container does not exist.</exception>
        public virtual model.ContainerEntry LookupContainerById(string containerId)
        {
            log.Debug("{");
            try
            {
                this.CheckConnection();

                log.Debug("containerId={0}", containerId);

                // Naming contexts are resolved from the cached list before any directory bind is
                // attempted.
                model.ContainerEntry container = this.NamingContexts.GetById(containerId);

                if (container == null)
                {
                    BindingInfo binding = null;

                    // The DN and GUID are both packed into the container id. The GUID is always
                    // used for binding, so the container is found even if it was renamed or moved.
                    // The DN serves only to choose the binding.
                    string containerDn = Utils.GetDnFromContainerEntryId(containerId);

                    Guid containerGuid = Utils.GetGuidFromContainerEntryId(containerId);

                    if (!string.IsNullOrEmpty(containerDn))
                    {
                        // It needs a valid binding in order to construct search path and
                        // bind to the container
                        binding = this.CheckReadOnlyBinding(containerDn);

                        log.Debug("containerDn={0}, binding server={1}", containerDn, binding.ServerName);
                    }
                    else
                    {
                        // There is no clue to retrieve a valid binding
                        // thus the PCE default credentials will be used
                        log.Debug("containerDn empty, try use default binding");
                        binding = this.CheckDefaultBinding();
                        log.Debug("containerDn empty, use default binding server '{0}'", binding.ServerName);
                    }

                    using (DirectoryEntry containerEntry = AdsiUtility.CreateDirectoryEntry(
                               binding, AdParser.GetDnForObjectGuidS(containerGuid)))
                    {
                        container = this.DirectoryEntryAsContainerEntry(containerEntry);
                    }
                }

                return container;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Gets the container corresponding to the path.
        /// </summary>
        /// <param name="path">The container path.</param>
        /// <returns>The browse container object with the information corresponding to the specified Container ID.</returns>
        /// <exception cref="AdConnectorBaseException">If the container does not exist.</exception>
        public virtual model.ContainerEntry LookupContainerByPath(string path)
        {
            this.CheckConnection();

            model.ContainerEntry container = this.NamingContexts.GetByDn(path);

            if (container == null)
            {
                // Get the binding for the specified path
                using (DirectoryEntry containerEntry = AdsiUtility.CreateDirectoryEntry(this.CheckReadOnlyBinding(path), path))
                {
                    container = this.DirectoryEntryAsContainerEntry(containerEntry);
                }
            }

            return container;
        }

        /// <summary>
        /// Gets the list of the child containers.
        /// </summary>
        /// <param name="rootContainer">The root container.</param>
        /// <returns>The list of the child containers.</returns>
        public virtual IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            this.CheckConnection();

            // If root is null it returns all naming contexts
            if (rootContainer == null)
            {
                foreach (var nc in this.NamingContexts.GetAllNamingContexts())
                {
                    yield return nc;
                }

                yield break;
            }

            // The entry and searcher stay open until the caller finishes enumerating or disposes
            // the iterator.
            using (DirectoryEntry rootEntry =
                    AdsiUtility.CreateDirectoryEntry(
                    this.CheckReadOnlyBinding(rootContainer.Path), rootContainer.Path))
            using (DirectorySearcher searcher = new DirectorySearcher(rootEntry))
            {
                searcher.Filter = this.GetBrowseFilter().ToString();
                // OneLevel returns only direct children, which matches browsing one tree level at
                // a time.
                searcher.SearchScope = SearchScope.OneLevel;

                foreach (var item in this.SearchContainers(searcher))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Checks if the container is a parent for the other specified container.
        /// </summary>
        /// <param name="parentContainer">The parent container.</param>
        /// <param name="possibleChildContainer">The container to check being a direct child to the container.</param>
        /// <returns><c>true</c> if possibleChild is in the list of the child containers for the container; otherwise, <c>false</c>.</returns>
        public virtual bool IsParent(model.ContainerEntry parentContainer, model.ContainerEntry possibleChildContainer)
        {
            this.CheckConnection();
            return this.IsParent(parentContainer.Path, possibleChildContainer.Path);
        }

        /// <summary>
        /// Checks if the container is a parent for the specified <see cref="SystemEntry"/>.
        /// </summary>
        /// <param name="parentContainer">The parent container.</param>
        /// <param name="possibleChild">The the system entry to check being a direct child to the container.</param>
        /// <returns>
        /// <c>true</c> if possibleChild is one of the system entries belonging to the container; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsParent(model.ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            this.CheckConnection();

            // Check if a possible child is a root entry
            if (possibleChild.ParentPath == null)
            {
                return false;
            }

            // The entry counts when its parent path equals the container, or when it lies anywhere
            // below the container.
            return
                string.Equals(
                    parentContainer.Path, possibleChild.ParentPath, StringComparison.OrdinalIgnoreCase) ||
                this.IsParent(parentContainer.Path, possibleChild.ParentPath);
        }

        #endregion IBrowse interface implementation

        #region Schema

        /// <summary>
        /// Gets the strategy of getting display specifiers.
        /// </summary>
        /// <returns>The strategy of getting display specifiers.</returns>
        protected virtual DisplaySpecifiersStrategy GetDisplaySpeciferStrategy()
        {
            return new EmptyDisplaySpecifiersStrategy();
        }

        /// <summary>
        /// Gets the schema extension helper use to discover additional attributes.
        /// </summary>
        /// <returns>The schema extension helper use to discover additional attributes, or <c>null</c> if there is none.</returns>
        protected virtual ISchemaExtension GetSchemaExtension()
        {
            return null;
        }

        /// <summary>
        /// Determines whether the specified ADSI attribute syntax is a syntax that represent a reference to an object.
        /// </summary>
        /// <param name="adsSyntax">The ADSI syntax.</param>
        /// <returns><c>true</c> if the specified ADSI syntax represents something which is an object reference; otherwise, <c>false</c>.</returns>
        /// <remarks>
        /// Please see the complete list of syntaxes here: http://msdn.microsoft.com/en-us/library/aa772194(v=vs.85).aspx
        /// </remarks>
        protected virtual bool IsReferenceAttribute(string adsSyntax)
        {
            // Only the DN syntax counts as a reference; other DN-bearing syntaxes are not
            // included.
            return string.Equals("DN", adsSyntax, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the attribute syntax.
        /// </summary>
        /// <param name="adsSyntax">The ADSI attribute syntax.</param>
        /// <returns>Attribute syntax for the specified ADSI attribute syntax.</returns>
        protected virtual model.QcAttributeType GetAttributeSyntax(string adsSyntax)
        {
            model.QcAttributeType result;

            if (DefaultSyntaxes.Map.TryGetValue(adsSyntax, out result))
            {
                return result;
            }

            // Syntaxes that are not in the map fall back to String.
            return QcAttributeType.String;
        }

        /// <summary>
        /// Gets schema of the directory service.
        /// </summary>
        /// <returns>The dictionary with the schema definition. The key value of the dictionary is the class name.</returns>
        /// <exception cref="AdConnectorBaseException">Other exception depending on directory server error code.</exception>
        private Dictionary<string, AdClassSchemaDefinition> GetSchema()
        {
            // The schema is built once and cached until Disconnect clears it. No lock guards this
            // lazy initialization.
            if (this.schema == null)
            {
                // Initialize a new map to store schema
                Dictionary<string, AdClassSchemaDefinition> classes =
                    new Dictionary<string, AdClassSchemaDefinition>(StringComparer.OrdinalIgnoreCase);

                // Load display specifiers
                Dictionary<string, ClassDisplaySpecifiers> displaySpecifiers =
                    this.GetDisplaySpeciferStrategy().GetDisplaySpecifiers(this.CheckDefaultBinding());

                // Load all attributes from the schema
                Dictionary<string, model.AttributeSchemaDefinition> attrs = this.GetAttributes();

                ISchemaExtension schemaExtension = this.GetSchemaExtension();

                using (DirectoryEntry schemaEntry = AdsiUtility.CreateDirectoryEntry(this.CheckDefaultBinding(), "schema"))
                {
                    IADsContainer schemaContainer = schemaEntry.GetNativeObject() as IADsContainer;

                    // Apply the filter to reduce the amount of information
                    schemaContainer.Filter = new object[] { "class" };

                    // The enumerator is walked explicitly to release its underlying COM object
                    IEnumerator enumerator = schemaContainer.GetEnumerator();

                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            object childObject = enumerator.Current;

                            try
                            {
                                IADsClass adsClass = childObject as IADsClass;

                                if (adsClass == null)
                                {
                                    continue;
                                }

                                // Skip common system reserved classes
                                if (adsClass.Abstract || adsClass.Auxiliary)
                                {
                                    continue;
                                }

                                AdClassSchemaDefinition classSchema = CreateClassSchemaDefinition(
                                    adsClass, attrs, displaySpecifiers, schemaExtension);

                                // The dictionary uses an indexer, so a duplicate class name
                                // overwrites the earlier entry instead of throwing.
                                classes[classSchema.Name] = classSchema;
                            }
                            finally
                            {
                                // Each child RCW is released as soon as it has been used, instead
                                // of waiting for the finalizer.
                                if (childObject != null)
                                {
                                    AdsMarshal.ReleaseComObject(childObject);
                                }
                            }
                        }
                    }
                    finally
                    {
                        ICustomAdapter comAdapter = enumerator as ICustomAdapter;

                        if (comAdapter != null)
                        {
                            // Releasing the object behind the enumerator frees the COM enumerator
                            // as well.
                            AdsMarshal.ReleaseComObject(comAdapter.GetUnderlyingObject());
                        }
                    }
                } // using

                this.schema = classes;
            }

            return this.schema;
        }

        private static AdClassSchemaDefinition CreateClassSchemaDefinition(
            IADsClass adsClass,
            Dictionary<string, model.AttributeSchemaDefinition> attrs,
            Dictionary<string, ClassDisplaySpecifiers> displaySpecifiers,
            ISchemaExtension schemaExtension)
        {
            string className = adsClass.Name;

            // Get display specifiers for the class
            ClassDisplaySpecifiers displaySpecifier;

            displaySpecifiers.TryGetValue(className, out displaySpecifier);

            // Create a list of all supported attribute names
            var attributeNames = new HashSet<string>(
                Utils.ConvertFromStringArrayOrSingleStringToIList(adsClass.OptionalProperties),
                StringComparer.OrdinalIgnoreCase);
            attributeNames.UnionWith(
                Utils.ConvertFromStringArrayOrSingleStringToIList(adsClass.MandatoryProperties));

            if (schemaExtension != null)
            {
                attributeNames.UnionWith(schemaExtension.GetExtendedAttributes(className));
            }

            AdClassSchemaDefinition classSchema = new AdClassSchemaDefinition(attributeNames.Count)
            {
                Name = className
            };

            if (displaySpecifier != null)
            {
                classSchema.DisplayName = displaySpecifier.displayName;
            }

            // For each attribute added from the supported list
            foreach (string attributeName in attributeNames)
            {
                model.AttributeSchemaDefinition attribute;

                // Names with no attribute definition are skipped and logged, so a class may list
                // fewer attributes than it declares.
                if (attrs.TryGetValue(attributeName, out attribute))
                {
                    model.AttributeSchemaDefinition attributeToAdd = attribute;

                    string attributeDisplayName;

                    if (displaySpecifier != null &&
                       displaySpecifier.propertySpecifiers.TryGetValue(attributeName, out attributeDisplayName))
                    {
                        // Use display name
                        attributeToAdd = new model.AttributeSchemaDefinition()
                        {
                            Name = attribute.Name,
                            DisplayName = attributeDisplayName,
                            Type = attribute.Type,
                            IsSingleValued = attribute.IsSingleValued,
                            IsObjectReference = attribute.IsObjectReference
                        };
                    }

                    classSchema.Attributes.Add(attributeToAdd);
                }
                else
                {
                    log.Debug("Can not find definition for attribute '{0}'", attributeName);
                }
            }

            return classSchema;
        }

        /// <summary>
        /// Gets all attributes from the schema.
        /// </summary>
        /// <returns>All attributes from the schema.</returns>
        private Dictionary<string, model.AttributeSchemaDefinition> GetAttributes()
        {
            using (DirectoryEntry schemaEntry = AdsiUtility.CreateDirectoryEntry(this.CheckDefaultBinding(), "schema"))
            {
                IADsContainer schemaContainer = schemaEntry.GetNativeObject() as IADsContainer;

                // Apply the filter to reduce the amount of information
                schemaContainer.Filter = new object[] { "property" };

                int containerCount = 0;

                try
                {
                    // If Count fails, capacity falls back to 0. That is only a sizing hint, and
                    // the dictionary still grows as needed.
                    containerCount = schemaContainer.Count;
                }
                catch (Exception)
                {
                    // Ignore this exception
                }

                Dictionary<string, model.AttributeSchemaDefinition> attributes =
                    new Dictionary<string, model.AttributeSchemaDefinition>(containerCount, StringComparer.OrdinalIgnoreCase);

                // A plain foreach loop would create about 40000 rcw wrapper COM objects during import
                // That's why the enumerator is walked explicitly and released afterwards
                IEnumerator enumerator = schemaContainer.GetEnumerator();

                try
                {
                    while (enumerator.MoveNext())
                    {
                        object childObject = enumerator.Current;

                        try
                        {
                            IADsProperty item = childObject as IADsProperty;

                            if (item == null)
                            {
                                continue;
                            }

                            model.AttributeSchemaDefinition attr = new model.AttributeSchemaDefinition()
                            {
                                Name = item.Name,
                                IsSingleValued = !item.MultiValued,
                                Type = this.GetAttributeSyntax(item.Syntax),
                                IsObjectReference = IsReferenceAttribute(item.Syntax)
                            };

                            // Add throws on a duplicate attribute name, and that exception aborts
                            // the whole schema load.
                            attributes.Add(attr.Name, attr);
                        }
                        finally
                        {
                            if (childObject != null)
                            {
                                AdsMarshal.ReleaseComObject(childObject);
                            }
                        }
                    }
                }
                finally
                {
                    ICustomAdapter comAdapter = enumerator as ICustomAdapter;

                    if (comAdapter != null)
                    {
                        AdsMarshal.ReleaseComObject(comAdapter.GetUnderlyingObject());
                    }
                }

                return attributes;
            } // using
        }

        /// <summary>
        /// Gets the class definitions in the schema.
        /// </summary>
        /// <returns>The list of the class definitions.</returns>
        public virtual IEnumerable<model.ClassSchemaDefinition> GetClasses()
        {
            this.CheckConnection();

            Dictionary<string, AdClassSchemaDefinition> allSchema = this.GetSchema();

            foreach (AdClassSchemaDefinition classSchema in allSchema.Values)
            {
                yield return classSchema;
            }
        }

        /// <summary>
        /// Gets the attribute definitions for the specified class name.
        /// </summary>
        /// <param name="className">Name of the class to get the property definitions of.</param>
        /// <returns>The list of the attribute definitions.</returns>
        /// <exception cref="AdConnectorBaseException">Other exception depending on directory server error code.</exception>
        public virtual IEnumerable<model.AttributeSchemaDefinition> GetAttributes(string className)
        {
            this.CheckConnection();

            Dictionary<string, AdClassSchemaDefinition> schema = this.GetSchema();
            AdClassSchemaDefinition classDefinition;

            if (schema.TryGetValue(className, out classDefinition))
            {
                return classDefinition.Attributes;
            }

            // An unknown class returns an empty list instead of throwing.
            return new model.AttributeSchemaDefinition[0];
        }

        #endregion Schema

        #region IObjectReferenceAttributesSupport Members

        /// <summary>
        /// Gets the strategy of resolving object reference attributes.
        /// </summary>
        /// <returns>The strategy of resolving object reference attributes.</returns>
        protected virtual ResolveObjectReferenceStrategy GetResolveObjectReferenceStrategy()
        {
            return new OneByOneResolveObjectReferenceStrategy();
        }

        /// <summary>
        /// Gets the strategy of updating the reference attribute of an object.
        /// </summary>
        /// <returns>The strategy of updating the reference attribute of an object.</returns>
        protected virtual UpdateObjectReferenceStrategy GetUpdateObjectReferenceStrategy()
        {
            return new CommonUpdateObjectReferenceStrategy();
        }

        /// <summary>
        /// Gets resolved object reference attributes.
        /// </summary>
        /// <param name="targetObject">The target object for which the reference attribute to be resolved.</param>
        /// <param name="attributeName">Name of the reference attribute.</param>
        /// <param name="attributesToLoad">The list of attributes to retrieve.</param>
        /// <returns>The resolved object references represented by <see cref="SystemEntry"/>.</returns>
        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, model.QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                this.CheckConnection();

                var strategy = this.GetResolveObjectReferenceStrategy();

                // Get the binding for the specified DN
                // The ReadOnly access is sufficient
                // because the BindingInfo is used only
                // to query the information
                return strategy.GetResolvedReferences(
                    this.CheckReadOnlyBinding(targetObject.Path),
                    targetObject, attributeName, attributesToLoad);
            }
            catch (System.ApplicationException ex)
            {
                // Here the original message is kept, unlike the export methods, which replace it
                // with a formatted error string.
                throw new AdConnectorBaseException(ex.Message, ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotResolveObjectReference, targetObject.Name, attributeName), ex);
            }
        }

        /// <summary>
        /// Updates the references stored into the target object attribute.
        /// </summary>
        /// <param name="targetObject">The target object to update.</param>
        /// <param name="attributeName">Name of the target attribute.</param>
        /// <param name="operation">The operation.</param>
        /// <param name="values">The values used to update object.</param>
        public void UpdateObjectReferenceAttributeValues(
            SystemEntry targetObject, string attributeName,
            model.QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            try
            {
                this.CheckConnection();

                var strategy = this.GetUpdateObjectReferenceStrategy();

                strategy.UpdateReferenceAttribute(
                    this.CheckReadWriteBinding(targetObject.Path),
                    targetObject, attributeName, operation, values);
            }
            catch (System.ApplicationException ex)
            {
                throw new AdConnectorBaseException(ex.Message, ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotUpdateReferenceAttribute, targetObject.Name, attributeName), ex);
            }
        }

        /// <summary>
        /// Reimports the object.
        /// </summary>
        /// <param name="objectToReimport">The object to reimport.</param>
        /// <param name="attributesToLoad">Names of the attributes to be returned.</param>
        /// <returns>The reimported object, or <c>null</c> if the object is not found.</returns>
        public virtual SystemEntry ReimportObject(SystemEntry objectToReimport, model.QcAttributeNameCollection attributesToLoad)
        {
            var reimported = this.GetReimportedObjectWithContext(objectToReimport, attributesToLoad);
            return reimported == null ? null : reimported.Item1;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Imports the objects of the specified type from the scope of the naming context.
        /// </summary>
        /// <param name="bindingInfo">The binding to the naming context.</param>
        /// <param name="objectType">Type of the objects to import.</param>
        /// <param name="attributesToLoad">Names of the attributes to be returned.</param>
        /// <param name="scopeConfiguration">The scope belonging to the naming context.</param>
        /// <param name="ldapFilter">The filter of the objects to import.</param>
        /// <param name="namingContext">The naming context.</param>
        /// <returns>The imported objects.</returns>
        private IEnumerable<SystemEntry> ImportFromNamingContext(
            BindingInfo bindingInfo, string objectType, model.QcAttributeNameCollection attributesToLoad,
            IList<ScopeEntry> scopeConfiguration, LdapFilter ldapFilter, model.ContainerEntry namingContext)
        {
            // Scope entries are sorted shortest DN first and then grouped into subtrees, each
            // rooted at an including entry. One subtree search is issued per group, so nested
            // includes inside a group are not searched twice.
            IList<IList<ScopeEntry>> scopeTree = this.GetSortedScopeTree(this.GetSortedScope(scopeConfiguration, namingContext));

            foreach (IList<ScopeEntry> sortedScope in scopeTree)
            {
                // The first entry of each subtree is the including root of the subtree
                string scopeContainerDn = sortedScope[0].Container.Path;

                DirectoryEntry scopeEntry;

                try
                {
                    scopeEntry = AdsiUtility.CreateDirectoryEntry(bindingInfo, scopeContainerDn);
                }
                catch (COMException ex)
                {
                    throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotImportFromScopeContainer, scopeContainerDn), ex);
                }

                using (scopeEntry)
                using (DirectorySearcher searcher = new DirectorySearcher(scopeEntry))
                {
                    searcher.PageSize = this.SearchPageSize;
                    searcher.CacheResults = false;
                    searcher.SearchScope = SearchScope.Subtree;
                    searcher.Filter = ldapFilter.ToString();
                    searcher.PropertiesToLoad.AddRange(attributesToLoad.ToArray());

                    SearchResultCollection searchResults;

                    try
                    {
                        searchResults = searcher.FindAll();
                    }
                    catch (COMException ex)
                    {
                        throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotImportFromScopeContainer, scopeContainerDn), ex);
                    }

                    using (searchResults)
                    {
                        // COM errors raised while paging through results are wrapped with the
                        // scope container's DN. This way a failure in a later page still names
                        // where it happened.
                        var results = ContainerUtils.TryEnumerate<SearchResult, COMException>(
                            searchResults.Cast<SearchResult>(),
                            ex => new AdConnectorBaseException(string.Format(ErrorStrings.CanNotImportFromScopeContainer, scopeContainerDn), ex));

                        foreach (SearchResult result in results)
                        {
                            // The DN is derived from the ADsPath and may be adjusted by a derived
                            // class before the exclusion test. The exclusion check therefore runs
                            // on the prepared DN.
                            string dn = this.PrepareImportedObjectDn(AdParser.GetDnForAdsPathS(result.Path));

                            bool isExcluded = this.CheckDnForExclude(sortedScope, dn);

                            if (isExcluded)
                            {
                                continue;
                            }

                            yield return Utils.MakeSystemEntryForSearchResult(objectType, dn, result, attributesToLoad);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the scope sorted by the length of the container DN.
        /// </summary>
        /// <param name="scopeConfiguration">The scope to sort.</param>
        /// <param name="namingContext">The naming context included when the scope is empty.</param>
        /// <returns>The sorted scope.</returns>
        private IList<ScopeEntry> GetSortedScope(IList<ScopeEntry> scopeConfiguration, model.ContainerEntry namingContext)
        {
            // The array has at least one slot so that an empty scope still yields a single Include
            // of the whole naming context. For example, a count of 0 gives an array of length 1.
            ScopeEntry[] sortedScope = new ScopeEntry[Math.Max(scopeConfiguration.Count, 1)];

            if (scopeConfiguration.Count > 0)
            {
                scopeConfiguration.CopyTo(sortedScope, 0);
            }
            else
            {
                sortedScope[0] = new ScopeEntry(namingContext, ScopeEntryType.Include);
            }

            // The sort must happen before GetSortedScopeTree and CheckDnForExclude, because both
            // depend on ancestors coming before descendants.
            Array.Sort(sortedScope, CompareScopeEntriesByDnLength);

            return sortedScope;
        }

        /// <summary>
        /// Compares the scope entries by the length of their container DN.
        /// </summary>
        /// <param name="x">The first scope entry.</param>
        /// <param name="y">The second scope entry.</param>
        /// <returns>The comparison result.</returns>
        private static int CompareScopeEntriesByDnLength(ScopeEntry x, ScopeEntry y)
        {
            // This subtraction cannot overflow, because both values are non-negative string
            // lengths. Array.Sort is not stable, so entries whose DNs have equal length may come
            // out in any order.
            return x.Container.Path.Length - y.Container.Path.Length;
        }

        /// <summary>
        /// Determines whether the DN is excluded by the nearest scope entry.
        /// </summary>
        /// <param name="sortedScope">The sorted subtree of the scope.</param>
        /// <param name="dn">The DN to check.</param>
        /// <returns><c>true</c> if the DN is excluded; otherwise, <c>false</c>.</returns>
        private bool CheckDnForExclude(IList<ScopeEntry> sortedScope, string dn)
        {
            bool isExcluded = false;

            // The nearest container is the one with the longest DN
            for (int i = sortedScope.Count - 1; i > 0; i--)
            {
                ScopeEntry scopeEntry = sortedScope[i];

                // The test is a plain suffix match on the DN string, not a component-wise one. For
                // example, "OU=XSales,DC=x" ends with "Sales,DC=x" and would count as matching a
                // scope entry for "OU=Sales,DC=x".
                if (dn.EndsWith(scopeEntry.Container.Path, StringComparison.OrdinalIgnoreCase))
                {
                    // The first match is the nearest scope container because of the sort order. A
                    // nearer Include therefore overrides a farther Exclude, so an object under an
                    // included OU inside an excluded OU is still imported.
                    if (scopeEntry.Type != ScopeEntryType.Exclude)
                    {
                        break;
                    }

                    isExcluded = true;
                    break;
                }
            }

            return isExcluded;
        }

        /// <summary>
        /// Gets the import cookie of the domain controller of the binding.
        /// </summary>
        /// <param name="bindingInfo">The binding to the domain controller.</param>
        /// <returns>The import cookie, or <c>null</c> if delta import is not supported.</returns>
        private DcCookie GetDomainDcImportCookie(BindingInfo bindingInfo)
        {
            // The result is cached after the first attempt. Once a COMException has been seen,
            // every later call returns null without querying RootDSE again.
            if (!this.supportsDeltaImport.HasValue || this.supportsDeltaImport.Value)
            {
                try
                {
                    string highestCommittedUsn = (string)Utils.GetRootDseProperty(bindingInfo, "highestCommittedUSN");

                    // A directory without update sequence numbers (e.g. OpenLDAP) has no delta import
                    if (highestCommittedUsn != null)
                    {
                        // long.Parse throws FormatException, not COMException, on a malformed value,
                        // and that exception escapes this method.
                        DcCookie cookie = new DcCookie(bindingInfo.ServerName, long.Parse(highestCommittedUsn));
                        this.supportsDeltaImport = true;
                        return cookie;
                    }
                }
                catch (COMException ex)
                {
                    log.DebugException(string.Empty, ex);
                }
            }

            // This line is reached only after a COMException, without a USN, or when the cached
            // value is already false. The cached flag is then set to false for the lifetime of the
            // instance.
            this.supportsDeltaImport = false;
            return null;
        }

        /// <summary>
        /// Splits the sorted scope into subtrees, each starting with an including entry.
        /// </summary>
        /// <param name="sortedScope">The sorted scope.</param>
        /// <returns>The list of the subtrees.</returns>
        private IList<IList<ScopeEntry>> GetSortedScopeTree(IList<ScopeEntry> sortedScope)
        {
            IList<IList<ScopeEntry>> scopeTree = new List<IList<ScopeEntry>>();

            foreach (ScopeEntry scopeEntry in sortedScope)
            {
                IList<ScopeEntry> subtree = null;

                foreach (IList<ScopeEntry> existingSubtree in scopeTree)
                {
                    // Entries arrive sorted by DN length, so any container that could be an
                    // ancestor has already started its subtree by the time a deeper entry is
                    // processed. The entry joins the first subtree whose root DN it ends with.
                    if (scopeEntry.Container.Path.EndsWith(existingSubtree[0].Container.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        subtree = existingSubtree;
                        break;
                    }
                }

                if (subtree == null)
                {
                    // Only an including entry can start a new subtree
                    if (scopeEntry.Type != ScopeEntryType.Include)
                    {
                        continue;
                    }

                    subtree = new List<ScopeEntry>();
                    scopeTree.Add(subtree);
                }

                subtree.Add(scopeEntry);
            }

            return scopeTree;
        }

        #endregion // Private methods

        #region EmptyArray helper class

        /// <summary>
        /// Internal helper class to return a cached instance of zero-length
        /// array.
        /// </summary>
        /// <typeparam name="T">Element type of the array.</typeparam>
        /// <remarks>
        /// We can not use <see cref="Array.Empty&lt;T&gt;()"/> because it is
        /// available only in .Net 4.6 and above.
        /// </remarks>
        private static class EmptyArray<T>
        {
            public static readonly T[] Instance = new T[0];
        }

        #endregion EmptyArray helper class
    }
}
