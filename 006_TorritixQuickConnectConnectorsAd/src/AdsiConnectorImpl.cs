namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    using System;
    using System.DirectoryServices;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.Runtime.InteropServices;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
    using System.Linq;
    using Connectors.AdsiConnector.ObjectCreationStrategies;
    using Connectors.AdsiConnector.MoveObjectStrategies;
    using Connectors.AdsiConnector.ModificationObjectStrategies;
    using Connectors.AdsiConnector.ObjectReferenceStrategies;

    /// <summary>
    /// Base for ADSI-based connectors. A derived class supplies the binding, the naming contexts,
    /// the connection check and Connect, and may replace the filters, strategies, schema extension
    /// and display specifiers.
    /// </summary>
    public abstract class AdsiConnectorImpl : IConnect, IImport, IExport, IBrowse, ISchema, IObjectReferenceAttributesSupport
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared empty array, returned when a class is not in the schema.
        /// </summary>
        private static class EmptyArray<T> { public static readonly T[] Instance = new T[0]; }

        /// <summary>
        /// Cached schema
        /// </summary>
        private Dictionary<string, AdsiClassSchemaDefinition> schema;

        /// <summary>
        /// The cache for naming attributes
        /// </summary>
        private Dictionary<string, string> namingAttributesCache
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Information about supporting the delta import operation by the connected server
        /// </summary>
        private bool? supportsDeltaImport = null;

        /// <summary>
        /// Size of page which is used for retrieving search results
        /// </summary>
        private int searchPageSize = 1000;

        /// <summary>
        /// The size of page which is used for retrieving the search result
        /// </summary>
        protected int SearchPageSize
        {
            get => searchPageSize;
            set => searchPageSize = value;
        }

        /// <summary>
        /// When implemented in a derived class, returns the binding information for the connector implemenation (configuration data)
        /// </summary>
        protected abstract BindingInfo Binding { get; }

        /// <summary>
        /// When implemented in a derived class, checks whether the connector has enough permissions
        /// </summary>
        protected abstract void CheckConnection();

        /// <summary>
        /// When implemented in a derived class, returns NamingContexts collection for the connector implementation 
        /// </summary>
        protected abstract INamingContexts NamingContexts { get; }

        /// <summary>
        /// When implemented in a derived class, receives the connection parameters passed from the identity management agent for the connector and sets up the connection.
        /// </summary>
        public abstract void Connect(IConnectionParameterCollection connectionParameters);

        /// <summary>
        /// When implemented in a derived class, indicates if the connection has already been established.
        /// </summary>
        public abstract bool IsConnected();

        /// <summary>
        /// Returns system entry for the <paramref name="entry"/> and <paramref name="isRootNode"/>
        /// </summary>
        /// <param name="entry">The directory entry</param>
        /// <param name="isRootNode">Specifies that the directory entry is a root node, i.e. the entry corresponds to one of the naming context objects</param>
        private ContainerEntry DirectoryEntryAsContainerEntry(DirectoryEntry entry, bool isRootNode)
        {
            ContainerEntry result = new ContainerEntry();
            // The DN the entry is bound at where the directory keeps no distinguishedName attribute
            // (an LDAP server names it entryDN, an operational attribute that is not loaded here).
            result.Path = entry.Properties["distinguishedName"].Value as string ?? AdParser.GetDnForAdsPathS(entry.Path);
            // The GUID is read from the native ADSI object of the entry.
            result.Id = Interop.ActiveDs.AdsMarshal.GetGuid(entry).ToString();
            if (!string.IsNullOrEmpty(result.Path))
            {
                result.DisplayName = AdParser.GetNameForDnS(result.Path);
            }
            result.ObjectType = entry.SchemaClassName;
            if (!isRootNode)
            {
                // Root nodes are naming contexts and get no parent path.
                result.ParentPrintablePath = AdParser.GetCanonicalNameForDnS(AdParser.GetParentDnForDnS(result.Path));
            }
            if (entry.Properties.Contains("description"))
            {
                result.Description = entry.Properties["description"].Value as string;
            }
            return result;
        }

        /// <summary>
        /// Returns convenient system entry wrapper for <paramref name="entry"/>
        /// </summary>
        /// <param name="entry">The directory entry</param>
        protected ContainerEntry DirectoryEntryAsContainerEntry(DirectoryEntry entry)
        {
            return DirectoryEntryAsContainerEntry(entry, false);
        }

        /// <summary>
        /// Returns system entry for the naming context directory entry <paramref name="entry"/>
        /// </summary>
        /// <param name="entry">The naming context directory entry</param>
        protected ContainerEntry RootDirectoryEntryAsContainerEntry(DirectoryEntry entry)
        {
            return DirectoryEntryAsContainerEntry(entry, true);
        }

        #region Search

        /// <summary>
        /// Searches the active directory with <paramref name="searcher"/> and returns results as an enumerable collection of SystemEntries
        /// </summary>
        private IEnumerable<ContainerEntry> Search(DirectorySearcher searcher, bool returnAsRootNodes,
                                                   string attributeToRetrieveDisplayName)
        {
            // These attributes are needed to build each node. The checks avoid adding the same
            // name twice to the caller's searcher.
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

            if (attributeToRetrieveDisplayName != null && !searcher.PropertiesToLoad.Contains(attributeToRetrieveDisplayName))
            {
                searcher.PropertiesToLoad.Add(attributeToRetrieveDisplayName);
            }
                
            // Paged results with caching off keep the result set out of memory, so the results can
            // be enumerated only once.
            searcher.PageSize = SearchPageSize;
            searcher.CacheResults = false;

            // Search is lazy. FindAll runs on the first MoveNext, and disposing the enumerator
            // early still disposes the result collection.
            using (var searchResults = searcher.FindAll())
            {
                foreach (SearchResult result in searchResults)
                {
                    ContainerEntry node = new ContainerEntry();
                    node.Path = AdParser.GetDnForAdsPathS(result.Path);
                    // Where the directory has no objectGUID, or returns it as text (Mono), the entry's GUID is read
                    var guidBytes = result.Properties.Contains("objectGUID") ? result.Properties["objectGUID"][0] as byte[] : null;
                    node.Id = (guidBytes != null ? new Guid(guidBytes) : Interop.ActiveDs.AdsMarshal.GetGuid(result.GetDirectoryEntry())).ToString();

                    if (attributeToRetrieveDisplayName != null && result.Properties.Contains(attributeToRetrieveDisplayName))
                    {
                        node.DisplayName = result.Properties[attributeToRetrieveDisplayName][0] as string;
                    }
                    else
                    {
                        node.DisplayName = AdParser.GetNameForDnS(node.Path);
                    }

                    if (result.Properties.Contains("objectClass"))
                    {
                        // The last objectClass value is taken as the type. Active Directory lists
                        // the class chain from top to the most specific class, so top, person,
                        // organizationalPerson, user yields user.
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
        #endregion

        /// <summary>
        /// Searches the active directory with <paramref name="searcher"/> and returns results as an enumerable collection of SystemEntries
        /// </summary>
        protected IEnumerable<ContainerEntry> SearchContainers(DirectorySearcher searcher)
        {
            return Search(searcher, false, null);
        }

        /// <summary>
        /// Searches the active directory with <paramref name="searcher"/> and returns results as an enumerable collection of SystemEntries
        /// </summary>
        protected IEnumerable<ContainerEntry> SearchContainers(DirectorySearcher searcher, string attributeToRetrieveDisplayName)
        {
            return Search(searcher, false, attributeToRetrieveDisplayName);
        }

        /// <summary>
        /// Searches the active directory with <paramref name="searcher"/> and returns results as root containers
        /// </summary>
        protected IEnumerable<ContainerEntry> SearchRootContainers(DirectorySearcher searcher)
        {
            return Search(searcher, true, null);
        }

        /// <summary>
        /// Searches the active directory with <paramref name="searcher"/> and returns results as root containers
        /// </summary>
        protected IEnumerable<ContainerEntry> SearchRootContainers(DirectorySearcher searcher, string attributeToRetrieveDisplayName)
        {
            return Search(searcher, true, attributeToRetrieveDisplayName);
        }
        
        /// <summary>
        /// Sets the connection to an inactive state.
        /// </summary>
        public virtual void Disconnect()
        {
            // Only the schema cache is cleared, so the next schema request reloads it. The naming
            // attribute cache and the delta import flag are kept.
            schema = null;
        }

        /// <summary>
        /// Determines if import is needed for a naming context and returns Scope entries for the naming context.
        /// </summary>
        /// <param name="allScopeConfiguration">All scope configuration for all naming contexts</param>
        /// <param name="namingContext">The naming context</param>
        /// <param name="isImportNeeded">Flag which indicates that importing for the naming context is needed</param>
        protected virtual IList<ScopeEntry> GetScopeForNamingContext(IList<ScopeEntry> allScopeConfiguration,
                                                                     ContainerEntry namingContext,
                                                                     out bool isImportNeeded)
        {
            var namingContextScope = new List<ScopeEntry>();
            // With no scope configured at all, the whole naming context is imported.
            if (allScopeConfiguration.Count == 0)
            {
                namingContextScope.Add(new ScopeEntry(namingContext, (ScopeEntryType.Include)));
            }
            
            foreach (var sc in allScopeConfiguration)
            {
                var scopeAllowed = true;
                // With a single naming context, every scope entry belongs to it. With more than
                // one, each entry is kept only if the nearest naming context for its container is
                // this one. An entry whose container has no naming context is dropped.
                if (NamingContexts.Count > 1)
                {
                    var nc = NamingContexts.GetNearestNamingContext(sc.Container.Path);
                    if (nc == null || !namingContext.Id.Equals(nc.Id, StringComparison.OrdinalIgnoreCase))
                    {
                        scopeAllowed = false;
                    }
                }

                if (scopeAllowed)
                {
                    namingContextScope.Add(sc);
                }
            }

            // Import is needed only if at least one Include entry remains for this naming context.
            // Exclude entries alone import nothing.
            isImportNeeded = false;

            foreach (var sc in namingContextScope)
            {
                if (sc.Type == ScopeEntryType.Include)
                {
                    isImportNeeded = true;
                    break;
                }
            }

            return namingContextScope;
        }

        /// <summary>
        /// Returns filter object for object type
        /// </summary>
        protected virtual LdapFilter GetFilterForObjectType(string objectType)
        {
            return LdapFilter.CreateComparison("objectClass", LdapFilterOperator.Equal, objectType);
        }


        /// <summary>
        /// Returns filter object for import
        /// </summary>
        /// <param name="context">The import context</param>
        /// <param name="namingContext">The naming context</param>
        /// <param name="currentImportRunCookie">The current import run cookie</param>
        protected virtual LdapFilter GetFilterForNamingContext(ImportContext context,
                                                               ContainerEntry namingContext,
                                                               ref string currentImportRunCookie)
        {
            // Base filter is objectClass equal to the requested object type; the USN bounds are
            // ANDed onto it below.
            var result = GetFilterForObjectType(context.ObjectType);

            // The run cookie is read from the server only for the first naming context that needs
            // import. Later naming contexts parse it back from the XML held in
            // currentImportRunCookie, so every naming context in one run shares the same upper USN
            // bound. The upper bound leaves changes committed during this run for the next delta
            // import.
            var ldapCurrentRunCookie = currentImportRunCookie == null ? GetCurrentCookie() : XmlTools.CreateFromXmlString<LdapImportCookie>(currentImportRunCookie);
            if (ldapCurrentRunCookie != null)
            {
                currentImportRunCookie = XmlTools.GetXmlRepresentation(ldapCurrentRunCookie);
                var search = LdapFilter.CreateComparison("uSNChanged", LdapFilterOperator.LessOrEqual,
                                                         ldapCurrentRunCookie.Usn.ToString());
                result = LdapFilter.CreateComposite(LdapFilterOperator.And, new[] {result, search});
            }
            

            if (!string.IsNullOrEmpty(context.ImportCookie))
            {
                var ldapImportCookie = XmlTools.CreateFromXmlString<LdapImportCookie>(context.ImportCookie);

                // USNs are counted per server, so the lower bound applies only when the previous
                // cookie came from the same server. Otherwise only the upper bound applies and the
                // import is full. Example: previous Usn 5000 and current 7200 give objectClass AND
                // uSNChanged <= 7200 AND uSNChanged >= 5001.
                if (string.Equals(ldapImportCookie.Server, Binding.ServerName, StringComparison.OrdinalIgnoreCase))
                {
                    var search = LdapFilter.CreateComparison("uSNChanged", LdapFilterOperator.GreaterOrEqual,
                                                             (ldapImportCookie.Usn + 1).ToString());

                    result = LdapFilter.CreateComposite(LdapFilterOperator.And, new[] {result, search});
                }
            }

            return result;
        }

        /// <summary>
        /// Prepares the DN of an imported object; derived classes may adjust it
        /// </summary>
        protected virtual string PrepareImportedObjectDn(string dn)
        {
            return dn;
        }

        /// <summary>
        /// Imports data from a naming context
        /// </summary>
        /// <param name="objectType">Target object type</param>
        /// <param name="attributesToLoad">A collection of attribute names which should be loaded</param>
        /// <param name="scopeConfiguration">Import scope of the root node.</param>
        /// <param name="ldapFilter">The filter</param>
        /// <param name="namingContext">The naming context</param>
        private IEnumerable<SystemEntry> ImportFromNamingContext(string objectType,
                                                                 QcAttributeNameCollection attributesToLoad,
                                                                 IList<ScopeEntry> scopeConfiguration,
                                                                 LdapFilter ldapFilter,
                                                                 ContainerEntry namingContext)
        {
            foreach (var containerEntries in GetSortedScopeTree(GetSortedScope(scopeConfiguration, namingContext)))
            {
                DirectoryEntry dirEntry;
                // Element 0 of a group is its root Include container, which has the shortest DN in
                // the group. The subtree search starts there.
                var scopeContainerDn = containerEntries[0].Container.Path;
                try
                {
                    dirEntry = AdsiUtility.CreateDirectoryEntry(Binding, scopeContainerDn);
                }
                catch (COMException ex)
                {
                    throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotImportFromScopeContainer,
                                                                       scopeContainerDn), ex);
                }

                // The bound entry is disposed together with the searcher, even when the search
                // fails.
                using (dirEntry)
                using (var dirSearcher = new DirectorySearcher(dirEntry))
                {
                    dirSearcher.PageSize = SearchPageSize;
                    dirSearcher.CacheResults = false;
                    dirSearcher.SearchScope = SearchScope.Subtree;
                    dirSearcher.Filter = ldapFilter.ToString();

                    dirSearcher.PropertiesToLoad.AddRange(attributesToLoad.ToArray());
                    SearchResultCollection searchResults;
                    try
                    {
                        searchResults = dirSearcher.FindAll();
                    }
                    catch (COMException ex)
                    {
                        throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotImportFromScopeContainer, scopeContainerDn), ex);
                    }

                    using (searchResults)
                    {
                        Func<COMException, Exception> exceptionProcessor = ex => new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotImportFromScopeContainer, scopeContainerDn), ex);

                        // TryEnumerate receives exceptionProcessor, which turns a COMException
                        // into the connector exception naming the scope container.
                        foreach (var searchResult in Torritix.ValbeRia.Common.Collections.ContainerUtils.TryEnumerate<SearchResult, COMException>(searchResults.Cast<SearchResult>(), exceptionProcessor))
                        {
                            var dn = PrepareImportedObjectDn(AdParser.GetDnForAdsPathS(searchResult.Path));

                            // Scope entries nested in the group are applied here, after the
                            // subtree search.
                            var excludeObjectByDn = CheckDnForExclude(containerEntries, dn);
                            if (excludeObjectByDn)
                            {
                                continue;
                            }

                            yield return Utils.MakeSystemEntryForSearchResult(objectType, dn, searchResult, attributesToLoad);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the scope configuration for naming context.
        /// </summary>
        /// <param name="scopeConfiguration">The scope configuration.</param>
        /// <param name="namingContext">The naming context.</param>
        /// <returns>Returns sorted array of scope entries for the naming context</returns>
        private IList<ScopeEntry> GetSortedScope(IList<ScopeEntry> scopeConfiguration,
                                                 ContainerEntry namingContext)
        {
            // The array holds at least one entry. An empty configuration becomes a single Include
            // of the naming context.
            var result = new ScopeEntry[Math.Max(scopeConfiguration.Count, 1)];
            if (scopeConfiguration.Count > 0)
            {
                scopeConfiguration.CopyTo(result, 0);
            }
            else
            {
                result[0] = new ScopeEntry(namingContext, (ScopeEntryType.Include));
            }

            // container that is closer to the root node comes first than a child container
            Array.Sort(result, CompareScopeEntriesByDnLength);

            return result;
        }

        /// <summary>
        /// Sorts shorter DNs first. An ancestor DN is always shorter than any DN beneath it.
        /// Array.Sort is not stable, so the order of equal-length DNs is unspecified.
        /// </summary>
        private static int CompareScopeEntriesByDnLength(ScopeEntry x, ScopeEntry y)
        {
            return ((x.Container.Path.Length) - (y.Container.Path.Length));
        }

        /// <summary>
        /// Checks whether exclude scope entries apply to <paramref name="dn"/>
        /// </summary>
        private bool CheckDnForExclude(IList<ScopeEntry> sortedScope, string dn)
        {
            var excludeObjectByDn = false;
            // Scans from the deepest scope entry to the shallowest, and the first container whose
            // DN the object's DN ends with decides the result: Exclude skips the object, Include
            // keeps it. Index 0 is the group root, which the search already covers, so the loop
            // stops before it. Example: Include OU=A, Exclude OU=B,OU=A, Include OU=C,OU=B,OU=A;
            // an object in OU=C is kept and an object directly in OU=B is skipped.
            for (var i = sortedScope.Count - 1; i > 0; i--)
            {
                var sorterScopeEntry = sortedScope[i];

                if (dn.EndsWith(sorterScopeEntry.Container.Path, StringComparison.OrdinalIgnoreCase))
                {
                    if (sorterScopeEntry.Type != ScopeEntryType.Exclude)
                    {
                        break;
                    }

                    excludeObjectByDn = true;
                    break;
                }
            }

            return excludeObjectByDn;
        }

        /// <summary>
        /// Imports object from the target directory <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Import context object. The context contains information about import options.</param>
        /// <returns>The consumer can read returned data as the enumeration is enumerated</returns>
        public virtual IEnumerable<SystemEntry> Import(ImportContext context)
        {
            // Import is an iterator, so this check and all directory work run only when the caller
            // starts enumerating.
            CheckConnection();

            var currentImportRunCookie = (string)null;
            foreach (var namingContext in NamingContexts.GetAllNamingContexts())
            {
                bool isImportNeeded;
                var namingContextScope = GetScopeForNamingContext(context.ScopeConfiguration, namingContext,
                                                                  out isImportNeeded);

                if (isImportNeeded)
                {
                    var ldapFilter = GetFilterForNamingContext(context, namingContext, ref currentImportRunCookie);
                    
                    foreach (var entry in ImportFromNamingContext(context.ObjectType, context.AttributesToLoad,
                                                                  namingContextScope, ldapFilter, namingContext))
                    {
                        yield return entry;
                    }
                }
            }

            // Runs only after the caller has enumerated every entry. If enumeration stops early or
            // throws, the previous cookie stays in the context. The cookie is null when no naming
            // context needed import or the server gave no USN, and the next run is then a full
            // import.
            context.ImportCookie = currentImportRunCookie;
        }

        /// <summary>
        /// Refreshes a data on an object from the target directory
        /// </summary>
        /// <param name="objectToReimport">The object which would like to revalidate</param>
        /// <param name="attributesToLoad">A collection of attribute names which should be loaded</param>
        public virtual SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            if (objectToReimport == null)
            {
                throw new ArgumentNullException("objectToReimport");
            }
            if (string.IsNullOrEmpty(objectToReimport.Path) && !objectToReimport.Attributes.Contains("objectGUID"))
            {
                throw new InvalidOperationException("The 'objectToReimport' parameter does not contain required data. The required data: SystemEntry.Path property or 'objectGuid' attribute value.");
            }

            // The path is tried first. If binding by path fails with one of the listed error
            // codes, the lookup continues by objectGUID, which does not depend on the DN.
            if (!string.IsNullOrEmpty(objectToReimport.Path))
            {
                try
                {
                    using (var de = AdsiUtility.CreateDirectoryEntry(Binding, objectToReimport.Path))
                    {
                        return Utils.MakeSystemEntryForDirectoryEntry(objectToReimport.ObjectType, objectToReimport.Path, de, attributesToLoad);
                    }
                }
                catch (COMException ex)
                {
                    // Only these three COM error codes let the lookup go on; any other error
                    // propagates unchanged.
                    if (ex.ErrorCode != -2147016656 
                        && ex.ErrorCode != -2147016563
                        && ex.ErrorCode != -2147217303)
                    {
                        throw;
                    }
                }
            }

            if (objectToReimport.Attributes.Contains("objectGUID"))
            {
                var objectGuid = objectToReimport.Attributes.GetGuidValue("objectGUID");
                // An empty GUID is rejected as an invalid format.
                if (objectGuid == Guid.Empty)
                {
                    throw new InvalidOperationException("The format of 'objectGuid' attribute value is invalid.");
                }

                try
                {
                    using (var de = AdsiUtility.CreateDirectoryEntry(Binding, AdParser.GetDnForObjectGuidS(objectGuid)))
                    {
                        string distinguishedName = de.Properties["distinguishedName"].Value as string ?? AdParser.GetDnForAdsPathS(de.Path);
                        return Utils.MakeSystemEntryForDirectoryEntry(objectToReimport.ObjectType, distinguishedName, de, attributesToLoad);
                    }
                }
                catch (COMException ex)
                {
                    // For these same three codes the method returns null; any other error
                    // propagates.
                    if (ex.ErrorCode != -2147016656
                        && ex.ErrorCode != -2147016563
                        && ex.ErrorCode != -2147217303)
                    {
                        throw;
                    }
                }
            }

            // object does not exist already
            return null;
        }

        /// <summary>
        /// Determines an attribute name which is used for naming the object type
        /// </summary>
        /// <param name="objectType">Target object type</param>
        protected virtual string GetNamingAttributeForObjectType(string objectType)
        {
            string result = null;
            // On a cache miss, reads the schema class and takes its first naming property. A
            // failure is logged and null is cached, so a failing class is not queried again.
            if (!namingAttributesCache.TryGetValue(objectType, out result))
            {
                try
                {
                    using (var de = AdsiUtility.CreateDirectoryEntry(Binding, "schema/" + objectType))
                    {
                        var adsiClass = Interop.ActiveDs.AdsMarshal.GetNativeObject(de) as Interop.ActiveDs.IADsClass;
                        if (adsiClass != null)
                        {
                            var namingProperties = Utils.ConvertFromStringArrayOrSingleStringToIList(adsiClass.NamingProperties);
                            if (namingProperties.Count > 0)
                            {
                                result = namingProperties[0];
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    log.DebugException("", ex);
                    // ignore
                }

                // Copy-on-write: the whole dictionary is replaced, so code still holding the old
                // reference never sees it mid-update. The copy keeps the case-insensitive
                // comparer.
                var cache = new Dictionary<string, string>(namingAttributesCache, namingAttributesCache.Comparer);
                cache[objectType] = result;
                namingAttributesCache = cache;
            }

            return result;
        }

        /// <summary>
        /// Returns the strategy for create operation in the AD environment
        /// </summary>
        /// <param name="objectType">The object class</param>
        protected virtual IObjectCreationStrategy GetObjectCreationStrategy(string objectType)
        {
            return new CommonObjectCreationStrategy();
        }

        /// <summary>
        /// Returns the strategy for move operation in the AD environment
        /// </summary>
        protected virtual IMoveObjectStrategy GetMoveObjectStrategy()
        {
            return new CommonMoveObjectStrategy();
        }

        /// <summary>
        /// Returns the strategy for modifying attributes operation in the AD environment
        /// </summary>
        /// <param name="objectType">The object class</param>
        protected virtual IObjectModificationStrategy GetObjectModificationStrategy(string objectType)
        {
            return new CommonObjectModificationStrategy();
        }

        /// <summary>
        /// Executes request to create object in target directory
        /// </summary>
        /// <param name="request">Create operation request.</param>
        /// <param name="attributesToLoad">A collection of attribute names which should be loaded</param>
        public virtual SystemEntry Create(ICreateRequest request, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                CheckConnection();

                var namingAttribute = GetNamingAttributeForObjectType(request.ObjectType);

                var strategy = GetObjectCreationStrategy(request.ObjectType);
                // When alternative names are given, the strategy is wrapped so that those names
                // can be used.
                if (request.AlternativeNames.Count > 0)
                    strategy = new ObjectCreationWithAlternativeNamesStrategy(strategy, request.AlternativeNames);

                return strategy.CreateObject(Binding, request.ObjectType, request.ParentPath, request.Name,
                                             request.Attributes, namingAttribute, attributesToLoad);

            }
            catch (ApplicationException ex)
            {
                // The ApplicationException itself is not kept; only its inner exception becomes
                // the cause, under the connector's message.
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotCreateObject, request.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotCreateObject, request.Name), ex);
            }
        }

        /// <summary>
        /// Executes request to modify a target object in target directory
        /// </summary>
        /// <param name="targetObject">Target object entry</param>
        /// <param name="request">Modify operation request. The 'Attributes' member of the request should contain modifications.</param>
        /// <param name="attributesToLoad">A collection of attribute names which should be loaded</param>
        public virtual SystemEntry Modify(SystemEntry targetObject, IModifyAttributesRequest request, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                CheckConnection();

                var strategy = GetObjectModificationStrategy(targetObject.ObjectType);
                return strategy.ModifyObject(Binding, targetObject, request.Attributes, attributesToLoad);
            }
            catch (ApplicationException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotModifyObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotModifyObject, targetObject.Name), ex);
            }
        }


        /// <summary>
        /// Moves a target object within target directory to the another parent.
        /// </summary>
        /// <param name="targetObject">Target object entry</param>
        /// <param name="request">Move operation request. The 'ParentPath' member of the request should contain the path of the desired new parent.</param>
        /// <param name="attributesToLoad">A collection of attribute names which should be loaded</param>
        public virtual SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                CheckConnection();

                var targetParentDn = request.ParentPath;
                var newName = targetObject.Name;
                
                // Move keeps the current name and changes only the parent.
                var strategy =GetMoveObjectStrategy();

                return strategy.MoveObject(Binding, targetObject, targetParentDn, newName, attributesToLoad);
            }
            catch (ApplicationException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex);
            }
        }

        /// <summary>
        /// Renames a target object within target directory.
        /// </summary>
        /// <param name="targetObject">Target object entry</param>
        /// <param name="request">Rename operation request. The 'Name' member of the request should contain the new object name.</param>
        /// <param name="attributesToLoad">A collection of attribute names which should be loaded</param>
        public virtual SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                CheckConnection();

                // Rename keeps the current parent and goes through the same move strategy with a
                // new name.
                var targetParentDn = targetObject.ParentPath;
                var newName = request.Name;

                var strategy = GetMoveObjectStrategy();
                if (request.AlternativeNames.Count > 0)
                    strategy = new MoveObjectWithAlternativeNamesStrategy(strategy, request.AlternativeNames);

                return strategy.MoveObject(Binding, targetObject, targetParentDn, newName, attributesToLoad);
            }
            catch (ApplicationException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotMoveOrRenameObject, targetObject.Name), ex);
            }
        }

        /// <summary>
        /// Deletes a target object within target directory.
        /// </summary>
        /// <param name="targetObject">Target object entry</param>
        public virtual void Delete(SystemEntry targetObject)
        {
            try
            {
                CheckConnection();

                using (var de = AdsiUtility.CreateDirectoryEntry(Binding, targetObject.Path))
                {
                    // DeleteTree removes the object together with everything beneath it.
                    de.DeleteTree();
                }
            }
            catch (ApplicationException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotDeleteObject, targetObject.Name), ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotDeleteObject, targetObject.Name), ex);
            }
        }

        /// <summary>
        /// Returns filter for searching AD browse containers
        /// </summary>
        protected virtual LdapFilter GetBrowseFilter()
        {
            // Presence of objectClass matches every entry, so browsing lists all children.
            return LdapFilter.CreatePresent("objectClass");
        }

        /// <summary>
        /// Determines if a container is a parent node for another container
        /// </summary>
        /// <param name="parentDn">The distinguishedName for the parent container</param>
        /// <param name="possibleChildDn">The distinguishedName for the possible child container</param>
        protected virtual bool IsParent(string parentDn, string possibleChildDn)
        {
            // if possibleChildDn does not end with parentDn then the 'parent' is not really the parent
            if (parentDn.Length >= possibleChildDn.Length)
            {
                return false;
            }
            // Compares parentDn with the trailing characters of possibleChildDn, ignoring case.
            // Any ancestor qualifies, not only the direct parent, and an equal DN returns false.
            if (string.Compare(parentDn, 0, possibleChildDn, possibleChildDn.Length - parentDn.Length, parentDn.Length, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            // Check if 'parent' is located between a given child DN and naming context root DN
            if (NamingContexts.Count > 1)
            {
                var nearestNcForParent = NamingContexts.GetNearestNamingContext(parentDn);
                var nearestNcForChild = NamingContexts.GetNearestNamingContext(possibleChildDn);

                if (nearestNcForParent == null || nearestNcForChild == null ||
                    !nearestNcForParent.Id.Equals(nearestNcForChild.Id, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up a container by its identifier
        /// </summary>
        public virtual ContainerEntry LookupContainerById(string containerId)
        {
            CheckConnection();

            // Naming contexts are answered from the collection without binding. Any other
            // container is bound by its GUID.
            var obj = NamingContexts.GetById(containerId);
            if (obj == null)
            {
                using (var de = AdsiUtility.CreateDirectoryEntry(Binding, AdParser.GetDnForObjectGuidS(containerId)))
                {
                    obj = DirectoryEntryAsContainerEntry(de);
                }
            }

            return obj;
        }

        /// <summary>
        /// Looks up a container by its path
        /// </summary>
        public virtual ContainerEntry LookupContainerByPath(string path)
        {
            CheckConnection();

            var obj = NamingContexts.GetByDn(path);
            if(obj == null)
            {
                using (var de = AdsiUtility.CreateDirectoryEntry(Binding, path))
                {
                    obj = DirectoryEntryAsContainerEntry(de);
                }
            }

            return obj;
        }

        /// <summary>
        /// Returns an enumerable collection of containers which are children of the target/root <paramref name="rootContainer"/> container.
        /// </summary>
        public virtual IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            CheckConnection();

            // A null root returns the naming contexts as the top-level nodes.
            if (rootContainer == null)
            {
                foreach (var nc in NamingContexts.GetAllNamingContexts()) yield return nc;
                yield break;
            }

            using (var entry = AdsiUtility.CreateDirectoryEntry(Binding, rootContainer.Path))
            using (var searcher = new DirectorySearcher(entry))
            {
                searcher.Filter = GetBrowseFilter().ToString();
                // OneLevel returns direct children only.
                searcher.SearchScope = SearchScope.OneLevel;

                foreach (var container in SearchContainers(searcher))
                {
                    yield return container;
                }
            }
        }

        /// <summary>
        /// Determines if <paramref name="possibleChildContainer"/> is a child container of <paramref name="parentContainer"/>
        /// </summary>
        public virtual bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            CheckConnection();

            return IsParent(parentContainer.Path, possibleChildContainer.Path);
        }

        /// <summary>
        /// Determines if <paramref name="possibleChild"/> system entry is a child of the <paramref name="parentContainer"/>
        /// </summary>
        public virtual bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            CheckConnection();

            // An entry without a parent path is a root and has no parent.
            if (possibleChild.ParentPath == null)
            {
                // root does not have any parent
                return false;
            }

            // True both for a direct child, where the parent paths are equal, and for any deeper
            // descendant.
            return string.Equals(parentContainer.Path, possibleChild.ParentPath, StringComparison.OrdinalIgnoreCase) ||
                   IsParent(parentContainer.Path, possibleChild.ParentPath);
        }

        /// <summary>
        /// Determines if the <paramref name="adsSyntax"/> is a reference syntax
        /// </summary>
        protected virtual bool IsReferenceAttribute(string adsSyntax)
        {
            // 1.3.6.1.4.1.1466.115.121.1.12 
            return string.Equals("DN", adsSyntax, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines attribute syntax and converts it to QcAttribute
        /// </summary>
        /// <param name="adsSyntax">AD syntax, for example, 1.3.6.1.4.1.1466.115.121.1.12</param>
        protected virtual QcAttributeType GetAttributeSyntax(string adsSyntax)
        {
            QcAttributeType type;
            // A syntax missing from the map is treated as a string.
            if (DefaultSyntaxes.Map.TryGetValue(adsSyntax, out type)) return type;

            return QcAttributeType.String;
        }

        #region Schema operations

        /// <summary>
        /// Returns the strategy for retrieving display specifier information
        /// </summary>
        protected virtual DisplaySpecifiersStrategy GetDisplaySpeciferStrategy()
        {
            return new EmptyDisplaySpecifiersStrategy();
        }

        /// <summary>
        /// When implemented in the derived class, returns object which can extended default list of attributes for the particular class
        /// </summary>
        protected virtual ISchemaExtension GetSchemaExtension()
        {
            // null means no extra attributes; CreateClassSchemaDefinition checks for it.
            return null;
        }

        /// <summary>
        /// Returns an enumerable collection of Class definitions in the target system.
        /// </summary>
        public virtual IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            CheckConnection();

            var allSchema = GetSchema();
            foreach (var classSchema in allSchema.Values)
            {
                yield return classSchema;
            }
        }

        /// <summary>
        /// Returns an enumerable collection of Attribute definitions for a class in the target system.
        /// </summary>
        public virtual IEnumerable<AttributeSchemaDefinition> GetAttributes(string className)
        {
            CheckConnection();

            var allSchema = GetSchema();

            AdsiClassSchemaDefinition result;
            if (allSchema.TryGetValue(className, out result))
            {
                return result.Attributes;
            }

            // An unknown class yields no attributes instead of an exception.
            return EmptyArray<AttributeSchemaDefinition>.Instance;
        }

        /// <summary>
        /// Returns cached schema. If the schema is not cached, creates schema first.
        /// </summary>
        private Dictionary<string, AdsiClassSchemaDefinition> GetSchema()
        {
            // Built once and reused until Disconnect clears it.
            if (schema == null)
            {
                var result = new Dictionary<string, AdsiClassSchemaDefinition>(StringComparer.OrdinalIgnoreCase);

                var displaySpecifiers =
                    GetDisplaySpeciferStrategy().GetDisplaySpecifiers(Binding);

                var attrs = GetAttributes();

                var schemaExtension = GetSchemaExtension();

                using (var root = AdsiUtility.CreateDirectoryEntry(Binding, "schema"))
                {
                    var ctn = Interop.ActiveDs.AdsMarshal.GetNativeObject(root) as Interop.ActiveDs.IADsContainer;
                    // Restricts the schema container enumeration to class objects.
                    ctn.Filter = new object[] { "class" };
                    foreach (var item in ctn)
                    {
                        try
                        {
                            var adsClass = item as Interop.ActiveDs.IADsClass;
                            if (adsClass == null) continue;

                            // skip abstract and auxiliary classes
                            if (adsClass.Abstract || adsClass.Auxiliary) continue;

                            var classInfo = CreateClassSchemaDefinition(adsClass, attrs, displaySpecifiers,
                                                                        schemaExtension);
                            // Keyed case-insensitively; a later class with the same name replaces
                            // the earlier one.
                            result[classInfo.Name] = classInfo;
                        }
                        finally
                        {
                            // Runs for every enumerated item, including skipped ones, because
                            // continue inside try still runs finally.
                            if (item != null)
                            {
                                Interop.ActiveDs.AdsMarshal.ReleaseComObject(item);
                            }
                        }
                    }
                }

                schema = result;
            }

            return schema;
        }

        /// <summary>
        /// Returns AD object class schema definition adsClass (schema object), attrs (attribute definitions) and displaySpecifiers (display information grouped by class name)
        /// </summary>
        private static AdsiClassSchemaDefinition CreateClassSchemaDefinition(Interop.ActiveDs.IADsClass adsClass, Dictionary<string, AttributeSchemaDefinition> attrs, Dictionary<string, ClassDisplaySpecifiers> displaySpecifiers, ISchemaExtension schemaExtension)
        {
            var className = adsClass.Name;
            ClassDisplaySpecifiers displaySpecifier;
            displaySpecifiers.TryGetValue(className, out displaySpecifier);

            // Optional, mandatory and extension attributes are merged case-insensitively, so a
            // name listed twice appears once.
            var allAttributesForClass = new HashSet<string>(Utils.ConvertFromStringArrayOrSingleStringToIList(adsClass.OptionalProperties), StringComparer.OrdinalIgnoreCase);
            allAttributesForClass.UnionWith(Utils.ConvertFromStringArrayOrSingleStringToIList(adsClass.MandatoryProperties));

            if (schemaExtension != null)
            {
                allAttributesForClass.UnionWith(schemaExtension.GetExtendedAttributes(className));
            }

            var result = new AdsiClassSchemaDefinition(allAttributesForClass.Count);
            result.Name = className;
            if (displaySpecifier != null)
            {
                result.DisplayName = displaySpecifier.displayName;
            }

            foreach (var an in allAttributesForClass)
            {
                AttributeSchemaDefinition adef;
                if (attrs.TryGetValue(an, out adef))
                {
                    var attr = adef;
                    string customizedDisplayName;
                    // A copy is made so that the definition shared through attrs keeps its own
                    // display name for other classes.
                    if (displaySpecifier != null && displaySpecifier.propertySpecifiers.TryGetValue(an, out customizedDisplayName))
                    {
                        // Replace display name of the attribute with a customized one
                        attr = new AttributeSchemaDefinition();
                        attr.Name = adef.Name;
                        attr.DisplayName = customizedDisplayName;
                        attr.Type = adef.Type;
                        attr.IsSingleValued = adef.IsSingleValued;
                        attr.IsObjectReference = adef.IsObjectReference;
                    }

                    result.Attributes.Add(attr);
                }
                else
                {
                    // An attribute with no definition is left out of the class.
                    log.Debug("Can not find definition for attribute '{0}'", an);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns definition of all attributes in the AD environment
        /// </summary>
        private Dictionary<string, AttributeSchemaDefinition> GetAttributes()
        {
            using (var root = AdsiUtility.CreateDirectoryEntry(Binding, "schema"))
            {
                var ctn = Interop.ActiveDs.AdsMarshal.GetNativeObject(root) as Interop.ActiveDs.IADsContainer;
                ctn.Filter = new object[] { "property" };
                var countOfAttributes = 0;
                try
                {
                    // The count is only a capacity hint and stays 0 when the provider cannot
                    // supply it.
                    countOfAttributes = ctn.Count;
                }
                catch (Exception)
                {
                    // ignore this exception
                    // some providers (for example, Classic AD) does not support the Count property of IADsContainer
                }

                var result = new Dictionary<string, AttributeSchemaDefinition>(countOfAttributes, StringComparer.OrdinalIgnoreCase);

                foreach (var item in ctn)
                {
                    try
                    {
                        var prop = item as Interop.ActiveDs.IADsProperty;
                        if (prop == null) continue;

                        var attr = new AttributeSchemaDefinition();
                        attr.Name = prop.Name;
                        attr.IsSingleValued = !prop.MultiValued;
                        attr.Type = GetAttributeSyntax(prop.Syntax);
                        attr.IsObjectReference = IsReferenceAttribute(prop.Syntax);
                        // Add throws if two properties share a name, ignoring case.
                        result.Add(attr.Name, attr);
                    }
                    finally
                    {
                        if (item != null)
                        {
                            Interop.ActiveDs.AdsMarshal.ReleaseComObject(item);
                        }
                    }
                }

                return result;
            }
        }
        #endregion

        #region Import implementation

        /// <summary>
        /// Returns information about the import run in which the current import operation is going to participate
        /// </summary>
        private LdapImportCookie GetCurrentCookie()
        {
            // null means the server has not been queried yet. Once this is false, the root DSE is
            // never asked again for the lifetime of this instance, because Disconnect does not
            // reset it.
            if (supportsDeltaImport == null || supportsDeltaImport.Value)
            {
                try
                {
                    var usnString = (string)Utils.GetRootDseProperty(Binding, "highestCommittedUSN");
                    // A directory without update sequence numbers (e.g. OpenLDAP) has no delta import
                    if (usnString != null)
                    {
                        // A value that is not a number throws FormatException, which is not caught
                        // here.
                        var current = new LdapImportCookie(Binding.ServerName, Int64.Parse(usnString));
                        supportsDeltaImport = true;
                        return current;
                    }
                }
                catch (COMException ex)
                {
                    // A COMException falls through and marks delta import as unsupported for this
                    // instance.
                    log.DebugException("", ex);
                }
            }

            supportsDeltaImport = false;
            return null;
        }

        /// <summary>
        /// Sorts scope to tree like structure
        /// </summary>
        /// <param name="sortedScope">Scope entries sorted by DN length</param>
        private IList<IList<ScopeEntry>> GetSortedScopeTree(IList<ScopeEntry> sortedScope)
        {
            // Groups the scope into subtrees, one per Include entry that lies under no earlier
            // group root. Because the input is sorted by DN length, an ancestor is always placed
            // before its descendants, so every later entry under a group root joins that group
            // instead of starting a new one. For example, Include DC=x, then Exclude OU=B,DC=x,
            // then Include OU=C,DC=y gives two groups: [DC=x, OU=B,DC=x] and [OU=C,DC=y]. An
            // Exclude that falls under no group is dropped. A nested Include joins its enclosing
            // group, so its subtree is never searched twice.
            IList<IList<ScopeEntry>> result = new List<IList<ScopeEntry>>();
            
            foreach (var scopeEntry in sortedScope)
            {
                IList<ScopeEntry> subtreeScope = null;
                foreach (var subtree in result)
                {
                    if (scopeEntry.Container.Path.EndsWith(subtree[0].Container.Path, StringComparison.OrdinalIgnoreCase))
                    {
                        subtreeScope = subtree;
                        break;
                    }
                }

                if (subtreeScope == null)
                {
                    if (scopeEntry.Type != ScopeEntryType.Include)
                    {
                        continue;
                    }
                    subtreeScope = new List<ScopeEntry>();
                    result.Add(subtreeScope);
                }

                subtreeScope.Add(scopeEntry);
            }

            return result;
        }
        #endregion

        #region Object reference handling

        /// <summary>
        /// Returns the objects referenced by an attribute of the target object.
        /// </summary>
        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            try
            {
                CheckConnection();

                var strategy = GetResolveObjectReferenceStrategy();
                return strategy.GetResolvedReferences(Binding, targetObject, attributeName, attributesToLoad);
            }
            catch (ApplicationException ex)
            {
                // The ApplicationException's message is kept, with its inner exception as the
                // cause.
                throw new AdsiConnectorBaseException(ex.Message, ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotResolveObjectReference, targetObject.Name, attributeName), ex);
            }
        }

        /// <summary>
        /// Updates the values of a reference attribute of the target object.
        /// </summary>
        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            try
            {
                CheckConnection();

                var strategy = GetUpdateObjectReferenceStrategy();
                strategy.UpdateReferenceAttribute(Binding, targetObject, attributeName, operation, values);
            }
            catch (ApplicationException ex)
            {
                throw new AdsiConnectorBaseException(ex.Message, ex.InnerException);
            }
            catch (COMException ex)
            {
                throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotUpdateReferenceAttribute, targetObject.Name, attributeName), ex);
            }
        }

        /// <summary>
        /// Returns the strategy for resolving object references in the AD environment
        /// </summary>
        protected virtual ResolveObjectReferenceStrategy GetResolveObjectReferenceStrategy()
        {
            return new OneByOneResolveObjectReferenceStrategy();
        }

        /// <summary>
        /// Returns the strategy for updating object references in the AD environment
        /// </summary>
        protected virtual UpdateObjectReferenceStrategy GetUpdateObjectReferenceStrategy()
        {
            return new CommonUpdateObjectReferenceStrategy();
        }
        #endregion
    }
}
