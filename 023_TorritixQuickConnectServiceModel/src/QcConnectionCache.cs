/*
 * Serves cached connection objects through an internal connection-cache client. The unbounded
 * GetObjects overload pages through a server-side channel in fixed-size batches. The other members
 * pass their calls straight to the client.
 */
using System.Collections.Generic;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides access to identity management data.
    /// </summary>
    public class QcConnectionCache : IQcConnectionCache
    {
        /// <summary>
        /// Number of entries requested per GetObjects call. A batch shorter than this ends the
        /// paging loop.
        /// </summary>
        private const int GetObjectsBulkSize = 10;

        private ServiceModel.Internal.IConnectionCache connectionCacheClient;

        internal QcConnectionCache(ServiceModel.Internal.IConnectionCache connectionCacheClient)
        {
            this.connectionCacheClient = connectionCacheClient;
        }

        #region IQcConnectionCache Members

        /// <summary>
        /// As an iterator, this opens no channel until enumeration starts. With 23 matches it
        /// fetches 10, then 10, then 3, and stops. With exactly 20 matches it needs a third, empty
        /// batch before it stops.
        /// </summary>
        public IEnumerable<SystemEntry> GetObjects(string objectType, QcEntryFilter filter)
        {
            var channelID = connectionCacheClient.CreateGetObjectsChannel(objectType, filter);
            try
            {
                IList<SystemEntry> entries;
                do
                {
                    entries = connectionCacheClient.GetObjects(channelID, GetObjectsBulkSize);
                    foreach (var entry in entries)
                    {
                        yield return entry;
                    }
                } while (entries.Count >= GetObjectsBulkSize);
            }
            finally
            {
                // Runs when enumeration ends or when the enumerator is disposed early, such as
                // after a foreach break, so the channel is released in those cases too.
                connectionCacheClient.DisposeChannel(channelID);
            }
        }

        public IEnumerable<SystemEntry> GetObjects(string objectType, QcEntryFilter filter, int maxLimit)
        {
            return connectionCacheClient.GetObjects(objectType, filter, maxLimit);
        }

        public int GetObjectsCount(string objectType)
        {
            return connectionCacheClient.GetObjectsCount(objectType);
        }

        public IEnumerable<string> AvailableObjectTypes()
        {
            return connectionCacheClient.AvailableObjectTypes();
        }

        #endregion

    }
}
