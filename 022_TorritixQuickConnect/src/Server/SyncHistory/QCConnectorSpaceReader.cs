/*
 * Reads the stored objects of one object type for a named connection and wraps each one for
 * callers. The connection name is resolved through the connection configuration. Its connector
 * space is then loaded from the database managers, and the object type selects a sub-space within
 * it. An optional hashtable filter is turned into property filters by the helper class, which
 * pairs each key with a property descriptor and uses the value text as the match value.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.QcProjects;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    public class QCConnectorSpaceReader : IQCConnectorSpaceReader
    {
        /// <summary>
        /// Iterator method: nothing here runs, including the argument checks, until the caller
        /// starts enumerating the result. An invalid name therefore surfaces at the first MoveNext,
        /// not at the call. An unknown connection or a missing connector space yields an empty
        /// sequence instead of an error.
        /// </summary>
        public IEnumerable<QCObjectEntry> GetObjects(
            string connectionName, 
            string objectType, 
            FilterForObjects filter)
        {
            if (string.IsNullOrEmpty(connectionName))
            {
                throw new System.ArgumentException(@"Parameter is null or empty!", "connectionName");
            }
            if (string.IsNullOrEmpty(objectType))
            {
                throw new System.ArgumentException(@"Parameter is null or empty!", "objectType");
            }

            Connection[] connections = ConfigManagers.ConnectionConfigManager
                .GetConnectionsByNameFilter(connectionName);
            if (connections.Length < 1)
            {
                yield break;
            }

            // When the name filter matches several connections, only the first returned one is
            // used.
            Guid connectionId = connections[0].Id;
            IConnectorSpace connectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(connectionId, false);
            if (connectorSpace == null)
            {
                yield break;
            }

            String subSpaceName = objectType;

            IConnectorSubSpace subSpace = connectorSpace.GetSubSpace(subSpaceName);

            // A null filter, or a filter with a null EntryFilter, becomes an empty filter array.
            Hashtable entryFilter = (filter != null) ? filter.EntryFilter : null;
            PropertyFilter[] filters = ToolsForPropertyFilters.GetPropertyFilters(entryFilter);

            IEnumerable<SystemEntry> entries = subSpace.GetObjects(filters, -1);

            foreach (SystemEntry entry in entries)
            {
                // Each entry carries the connection name exactly as the caller passed it, together
                // with the resolved connection id.
                yield return new QCObjectEntry(connectionName, connectionId, entry);
            }
        }
    }


    static class ToolsForPropertyFilters
    {
        /// <summary>
        /// Converts each hashtable entry to a filter of key text and value text. For example, a
        /// table holding Name mapped to "abc" gives one PropertyFilter whose descriptor is built
        /// from "Name" and whose value is "abc". ToString is called on every key and value, so
        /// entries must not have null values.
        /// </summary>
        public static PropertyFilter[] GetPropertyFilters(Hashtable filterHashtable)
        {
            if (filterHashtable == null)
            {
                // The null case returns the shared empty array instance rather than allocating a
                // new one.
                return EmptyArray<PropertyFilter>.Instance;
            }

            PropertyFilter[] result = new PropertyFilter[filterHashtable.Count];
            int count = 0;

            // Output order follows the hashtable's enumeration order, which is not the order the
            // entries were added.
            foreach (object key in filterHashtable.Keys)
            {
                object value = filterHashtable[key];
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(key.ToString(), value.ToString());
                PropertyFilter qcPropertyFilter =  GetPropertyFilter(pair);
                result[count++] = qcPropertyFilter;
            }

            return result;
        }

        private static PropertyFilter GetPropertyFilter(KeyValuePair<string, string> pair)
        {
            string key = pair.Key;
            string value = pair.Value;
            QcAttributePropertyDescriptor propertyDescriptor = new QcAttributePropertyDescriptor(key);

            PropertyFilter result = new PropertyFilter(propertyDescriptor, value);
            return result;
        }
    }
}
