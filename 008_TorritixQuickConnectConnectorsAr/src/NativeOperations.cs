namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;

    using Interop.ActiveDs;

    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.AdsiHelpers.Extensions;

    internal interface IAdsiSearchResults : IEnumerable<IAdsiSearchResult>, IDisposable
    {
    }

    /// <summary>
    /// The directory operations the connector's helpers run, over System.DirectoryServices.
    /// </summary>
    internal class NativeOperations : INativeOperations
    {
        private static INativeOperations current = new NativeOperations();

        public static INativeOperations Current
        {
            get { return current; }
            set { current = value ?? new NativeOperations(); }
        }

        public IAdsiProviderEntry CreateAdsiProviderEntry(BindingInfo bindingInfo, string dn)
        {
            return new AdsiProviderEntry(AdsiUtility.CreateDirectoryEntry(bindingInfo, dn));
        }

        public IAdsiSearcher CreateAdsiSearcher(IAdsiProviderEntry entry, string filter, string[] propertiesToLoad, SearchScope searchScope)
        {
            return new AdsiSearcher(AdsiUtility.CreateDirectorySearcher(((AdsiProviderEntry)entry).Entry, filter, propertiesToLoad, searchScope));
        }

        public string GetSchemaConfigurationNamingContext(BindingInfo bindingInfo)
        {
            return (string)Utils.GetRootDseProperty(bindingInfo, "schemaNamingContext");
        }

        private sealed class AdsiProviderEntry : IAdsiProviderEntry
        {
            public AdsiProviderEntry(DirectoryEntry entry)
            {
                this.Entry = entry;
            }

            public DirectoryEntry Entry { get; private set; }

            public void RefreshCache(string[] propertyNames)
            {
                this.Entry.RefreshCacheSafely(propertyNames);
            }

            public bool ContainsProperty(string propertyName)
            {
                return this.Entry.Properties.Contains(propertyName);
            }

            public ICollection GetPropertyValue(string propertyName)
            {
                return this.Entry.Properties.Contains(propertyName) ? this.Entry.Properties[propertyName] : null;
            }

            public void SetPropertyValues(string name, ICollection values)
            {
                AdsiUtility.SetPropertyValues(this.Entry, name, values);
            }

            public void SetPropertyValues(string name, object[] values, ADS_PROPERTY_OPERATION_ENUM operation)
            {
                AdsiUtility.SetPropertyValues(this.Entry, name, values, operation);
            }

            public void CommitChanges()
            {
                this.Entry.CommitChanges();
            }

            public void Dispose()
            {
                this.Entry.Dispose();
            }
        }

        private sealed class AdsiSearcher : IAdsiSearcher
        {
            private readonly DirectorySearcher searcher;

            public AdsiSearcher(DirectorySearcher searcher)
            {
                this.searcher = searcher;
            }

            public IAdsiSearchResults FindAll()
            {
                return new AdsiSearchResults(this.searcher.FindAll());
            }

            public void Dispose()
            {
                this.searcher.Dispose();
            }
        }

        private sealed class AdsiSearchResults : IAdsiSearchResults
        {
            private readonly SearchResultCollection results;

            public AdsiSearchResults(SearchResultCollection results)
            {
                this.results = results;
            }

            public IEnumerator<IAdsiSearchResult> GetEnumerator()
            {
                return this.results.Cast<SearchResult>().Select(r => (IAdsiSearchResult)new AdsiSearchResult(r)).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            public void Dispose()
            {
                this.results.Dispose();
            }
        }

        private sealed class AdsiSearchResult : IAdsiSearchResult
        {
            private readonly SearchResult result;

            public AdsiSearchResult(SearchResult result)
            {
                this.result = result;
            }

            public ICollection GetPropertyValues(string propertyName)
            {
                return this.result.Properties.Contains(propertyName) ? this.result.Properties[propertyName] : null;
            }

            public bool ContainsProperty(string propertyName)
            {
                return this.result.Properties.Contains(propertyName);
            }
        }
    }
}
