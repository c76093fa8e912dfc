/*
 * Gathers the native directory calls that object-reference resolution uses behind one interface:
 * opening a DirectoryEntry from a dn, reading a property as an Array, and refreshing the cache for
 * chosen property names.
 */
using System;
using System.DirectoryServices;

using Torritix.QuickConnect.AdsiHelpers;


namespace Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies
{
    public interface IResolveObjectReferenceStrategyNativeOperations
    {
        DirectoryEntry CreateDirectoryEntry(BindingInfo bindingInfo, string dn);

        Array GetPropertyValueAsArray(DirectoryEntry dirEntry, string name, bool refreshCache);

        void RefreshCache(DirectoryEntry dirEntry, string[] propertyNames);
    }
}
