namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System;
    using System.Collections;
    using System.DirectoryServices;
    using System.Linq;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.AdsiHelpers.Extensions;

    /// <summary>
    /// A search result's property cache, as the schema reader and AdUtils read it.
    /// </summary>
    internal interface IAdsiSearchResult
    {
        ICollection GetPropertyValues(string propertyName);

        bool ContainsProperty(string propertyName);
    }

    /// <summary>
    /// An object bound by its DN whose property cache is read and written.
    /// </summary>
    internal interface IAdsiProviderEntry : IDisposable
    {
        void RefreshCache(string[] propertyNames);

        bool ContainsProperty(string propertyName);

        ICollection GetPropertyValue(string propertyName);
    }

    /// <summary>
    /// The directory calls AdUtils makes; Current is the one the connector uses.
    /// </summary>
    internal class NativeOperations
    {
        public static NativeOperations Current = new NativeOperations();

        public virtual IAdsiProviderEntry CreateAdsiProviderEntry(BindingInfo bindingInfo, string dn)
        {
            return new DirectoryEntryProviderEntry(AdsiUtility.CreateDirectoryEntry(bindingInfo, dn));
        }

        private class DirectoryEntryProviderEntry : IAdsiProviderEntry
        {
            private readonly DirectoryEntry entry;

            public DirectoryEntryProviderEntry(DirectoryEntry entry) { this.entry = entry; }

            public void RefreshCache(string[] propertyNames) { entry.RefreshCacheSafely(propertyNames); }

            public bool ContainsProperty(string propertyName) { return entry.Properties.Contains(propertyName); }

            public ICollection GetPropertyValue(string propertyName) { return entry.Properties[propertyName].Cast<object>().ToArray(); }

            public void Dispose() { entry.Dispose(); }
        }
    }

    /// <summary>
    /// IAdsiSearchResult over a DirectorySearcher's result.
    /// </summary>
    internal class AdsiSearchResult : IAdsiSearchResult
    {
        private readonly SearchResult result;

        public AdsiSearchResult(SearchResult result) { this.result = result; }

        public ICollection GetPropertyValues(string propertyName)
        {
            return result.Properties.Contains(propertyName) ? result.Properties[propertyName] : null;
        }

        public bool ContainsProperty(string propertyName) { return result.Properties.Contains(propertyName); }
    }
}
