/*
 * Indexes a fixed array of linked connection pairs by Id, so a pair can be fetched by id and all
 * pairs can be enumerated. The contents never change after construction.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class ConnectionPairsCache : IEnumerable<LinkedConnectionsPair>
    {
        private readonly IDictionary<Guid, LinkedConnectionsPair> allConnectionPairs;
        
        public ConnectionPairsCache(LinkedConnectionsPair[] allConnectionPairs)
        {
            // The capacity matches the array length. Add throws ArgumentException if two pairs
            // share an Id, so ids must be unique.
            this.allConnectionPairs = new Dictionary<Guid, LinkedConnectionsPair>(allConnectionPairs.Length);
            foreach (LinkedConnectionsPair pair in allConnectionPairs)
            {
                this.allConnectionPairs.Add(pair.Id, pair);
            }
        }

        public LinkedConnectionsPair GetConnectionsPair(Guid pairId)
        {
            LinkedConnectionsPair connectionsPair = null;
            // A missing id is an error rather than a null result: the caller gets an
            // InvalidOperationException that names the id.
            if (!allConnectionPairs.TryGetValue(pairId, out connectionsPair))
                throw new InvalidOperationException(string.Format("Connections pair with id '{0}' is not found.", pairId));
            return connectionsPair;
        }

        #region Implementation of IEnumerable

        public IEnumerator<LinkedConnectionsPair> GetEnumerator()
        {
            return allConnectionPairs.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
