/*
 * Keeps one opened connector connection per connection id and closes all of them on disposal.
 * GetConnector checks the shared ThreadSafeCache first. Only on a miss does it call
 * CreateConnector, which gets a connection from the injected provider, opens it and may assign id
 * attributes. Enumerating yields whatever connections are cached at that moment, and Dispose
 * empties the cache and closes each connection it held.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class ConnectedConnectorsCache : IEnumerable<IQcConnectorConnection>, IDisposable
    {
        private readonly IConnectorConnectionProvider connectorConnectionProvider;
        private readonly ThreadSafeCache<Guid, IQcConnectorConnection> cache = new ThreadSafeCache<Guid, IQcConnectorConnection>();

        public ConnectedConnectorsCache(IConnectorConnectionProvider connectorConnectionProvider)
        {
            this.connectorConnectionProvider = connectorConnectionProvider;
        }


        /// <summary>
        /// Lookup is by connection.Id alone, so a later call with the same id returns the
        /// connection that is already open. The unlocked read is a fast path, and AddItem checks
        /// again under its lock, so two threads that miss at the same moment still end up with one
        /// connector.
        /// </summary>
        public IQcConnectorConnection GetConnector(Connection connection, QcConnectorInfo connectorConfig)

        {
            IQcConnectorConnection connector = null;
            if (!this.cache.CacheDictionary.TryGetValue(connection.Id, out connector))
            {
                connector = this.cache.AddItem(connection.Id, () => this.CreateConnector(connection, connectorConfig));
            }
            return connector;
        }

        #region Implementations of IEnumerable

        public IEnumerator<IQcConnectorConnection> GetEnumerator()
        {
            return this.cache.CacheDictionary.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Implementations of IDisposable

        /// <summary>
        /// Clear returns the dictionary as it was before clearing. Each Close is passed to
        /// ExceptionUtils.TryExecute with a handler that logs the exception at debug level.
        /// </summary>
        public void Dispose()
        {
            IDictionary<Guid, IQcConnectorConnection> clearedCache = this.cache.Clear();
            foreach (var val in clearedCache.Values)
            {
                ExceptionUtils.TryExecute(val.Close,
                                          ex => log.DebugException(CommonLogMessages.ExceptionOccured, ex));
            }
        }

        #endregion

        /// <summary>
        /// Runs inside AddItem's lock. If GetConnection or Open throws, nothing is cached, and the
        /// next GetConnector for that id tries again.
        /// </summary>
        private IQcConnectorConnection CreateConnector(Connection connection, QcConnectorInfo connectorConfig)
        {
            IQcConnectorConnection connectorConnect = this.connectorConnectionProvider.GetConnection(connection);
            connectorConnect.Open();
            //we need this runtime level initialization because connectors can be optional
            if (connectorConnect.IsSupportedIInitialization && connection.UniqueIdAttributes.Count > 0)
            {
                // The connector gets id attributes only when it reports support for them and the
                // connection lists at least one unique id attribute. Otherwise IdAttributes is not
                // assigned.
                connectorConnect.IdAttributes = connection.UniqueIdAttributes;
            }
            return connectorConnect;
            
        }



        #region Implementation

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion


    }
}
