/*
 * Computes which attributes are in use and caches the results per connection id, then per object
 * type. A single UsedAttributesCalculator is built up front from all workflows, connections, pairs
 * and password sync rules. On a miss, the nested cache fetches the schema for the object type from
 * the connector held in ConnectedConnectorsCache and passes it to that calculator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class UsedAttributesCache
    {
        private readonly UsedAttributesCalculator calculator;
        private readonly ConnectedConnectorsCache connectorsCache;
        private readonly ThreadSafeCache<Guid, UsedAttributesForConnectionCache> cache = new ThreadSafeCache<Guid, UsedAttributesForConnectionCache>();

        public UsedAttributesCache(IEnumerable<Workflow> allWorkflows,
                                   IEnumerable<Connection> allConnections,
                                   IEnumerable<LinkedConnectionsPair> allConnectionPairs,
                                   IEnumerable<PasswordSynchronizationRule> allPwdSyncRules, 
                                   ConnectedConnectorsCache connectorsCache)
        {
            // Managers.ExtensionsManager is read once, here, when the cache is built.
            this.calculator = new UsedAttributesCalculator(allWorkflows, allConnections, allConnectionPairs, allPwdSyncRules, Managers.ExtensionsManager);
            this.connectorsCache = connectorsCache;
        }

        public UsedAttributes GetUsedAttributes(string objectType, Connection connection, QcConnectorInfo connectorConfig)
        {
            UsedAttributesForConnectionCache connectionCache = null;
            if (!this.cache.CacheDictionary.TryGetValue(connection.Id, out connectionCache))
            {
                // Creating the per-connection holder is cheap. The real work happens in its own
                // GetUsedAttributes.
                connectionCache = this.cache.AddItem(connection.Id, () => new UsedAttributesForConnectionCache(this));
            }
            return connectionCache.GetUsedAttributes(objectType, connection, connectorConfig);
        }

        #region Implementation
        internal class UsedAttributesForConnectionCache
        {
            private readonly UsedAttributesCache parent;
            private readonly ThreadSafeCache<string, UsedAttributes> cache = new ThreadSafeCache<string, UsedAttributes>();

            public UsedAttributesForConnectionCache(UsedAttributesCache parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Keyed only by objectType: the connection and config passed on the first call for a
            /// type decide the result, and later calls just return it.
            /// </summary>
            public UsedAttributes GetUsedAttributes(string objectType, Connection connection, QcConnectorInfo connectorConfig)
            {
                UsedAttributes usedAttributes = null;
                if (!this.cache.CacheDictionary.TryGetValue(objectType, out usedAttributes))
                {
                    usedAttributes = this.cache.AddItem(objectType, () => this.CalculateUsedAttributes(objectType, connection, connectorConfig));
                }
                return usedAttributes;
            }
            /// <summary>
            /// May create and open a connector as a side effect, because GetConnector does so on a
            /// miss.
            /// </summary>
            private UsedAttributes CalculateUsedAttributes(string objectType, Connection connection, QcConnectorInfo connectorConfig)
            {
                AttributeSchemaCollection connectorSchema = this.parent.connectorsCache.GetConnector(connection, connectorConfig).GetAttributes(objectType);
                // A missing or empty schema throws, so nothing is cached for that type, and the
                // next request repeats the whole lookup.
                if ((connectorSchema == null) || (connectorSchema.Count == 0))
                {
                    throw new InvalidOperationException(string.Format("Schema for the class '{0}' is not found.", objectType));
                }
                return parent.calculator.CalculateUsedAttributes(objectType, connectorSchema, connection, connectorConfig);
            }
            #endregion
        }
    }
}
