/*
 * Keeps one connector space per connection id. The connector space manager is asked only on the
 * first request for an id, and the same instance is returned afterwards.
 */
using System;
using Torritix.QuickConnect.ConnectorSpace;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class ConnectorSpacesCache
    {
        private readonly IConnectorSpaceManager connectorSpaceManager;
        private readonly ThreadSafeCache<Guid, IConnectorSpace> cache = new ThreadSafeCache<Guid, IConnectorSpace>();
        
        public ConnectorSpacesCache(IConnectorSpaceManager connectorSpaceManager)
        {
            this.connectorSpaceManager = connectorSpaceManager;
        }

        public IConnectorSpace GetConnectorSpace(Guid connectionId)
        {
            IConnectorSpace connectorSpace = null;
            if (!this.cache.CacheDictionary.TryGetValue(connectionId, out connectorSpace))
            {
                // The manager call runs under AddItem's lock. If it throws, nothing is stored.
                connectorSpace = this.cache.AddItem(connectionId, () => this.connectorSpaceManager.GetConnectorSpace(connectionId, true));
            }
            return connectorSpace;
        }
    }
}
