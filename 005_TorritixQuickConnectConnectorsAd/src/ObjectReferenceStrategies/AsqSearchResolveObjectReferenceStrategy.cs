using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.ValbeRia.Common.Collections;
using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies
{
    /// <summary>
    /// Resolves all references with one attribute scoped query (ASQ) on the object, paged.
    /// </summary>
    public class AsqSearchResolveObjectReferenceStrategy : ResolveObjectReferenceStrategy
    {
        private readonly int searchPageSize;

        public AsqSearchResolveObjectReferenceStrategy(int searchPageSize)
        {
            this.searchPageSize = searchPageSize;
        }

        /// <summary>
        /// Mono's System.DirectoryServices has no attribute scoped query (nor has OpenLDAP the
        /// control); there the references are resolved one by one.
        /// </summary>
        private static readonly bool IsAttributeScopeQuerySupported =
            typeof(DirectorySearcher).GetProperty("AttributeScopeQuery") != null;

        public override IEnumerable<SystemEntry> GetResolvedReferences(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad)
        {
            return IsAttributeScopeQuerySupported ?
                this.Search(bindingInfo, rootEntry, referenceAttributeName, attributesToLoad) :
                new OneByOneResolveObjectReferenceStrategy().GetResolvedReferences(bindingInfo, rootEntry, referenceAttributeName, attributesToLoad);
        }

        private IEnumerable<SystemEntry> Search(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad)
        {
            using (DirectoryEntry root = AdsiUtility.CreateDirectoryEntry(bindingInfo, rootEntry.Path))
            using (DirectorySearcher searcher = new DirectorySearcher(root))
            {
                searcher.SearchScope = SearchScope.Base;
                searcher.AttributeScopeQuery = referenceAttributeName;
                searcher.Filter = LdapFilter.CreatePresent("objectClass").ToString();
                searcher.PageSize = this.searchPageSize;
                searcher.CacheResults = false;
                searcher.PropertiesToLoad.AddRange(attributesToLoad.ToArray());
                if (!searcher.PropertiesToLoad.Contains("objectClass"))
                {
                    searcher.PropertiesToLoad.Add("objectClass");
                }

                Func<COMException, Exception> wrap = ex => new AdConnectorBaseException(
                    string.Format(ErrorStrings.CanNotResolveObjectReference, rootEntry.Path), ex);

                SearchResultCollection results;
                try
                {
                    results = searcher.FindAll();
                }
                catch (COMException ex)
                {
                    throw wrap(ex);
                }

                using (results)
                {
                    foreach (SearchResult result in ContainerUtils.TryEnumerate<SearchResult, COMException>(results.Cast<SearchResult>(), wrap))
                    {
                        var classes = result.Properties["objectClass"];
                        // The most specific class is the last one
                        string objectType = classes.Count > 0 ? classes[classes.Count - 1] as string : null;

                        yield return Utils.MakeSystemEntryForSearchResult(objectType, AdParser.GetDnForAdsPathS(result.Path), result, attributesToLoad);
                    }
                }
            }
        }
    }
}
