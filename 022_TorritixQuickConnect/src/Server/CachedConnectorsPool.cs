/*
 * Keeps one shared, reference-counted connector for each distinct set of connection parameters, so
 * callers with equal parameters reuse one connected instance. TryGetConnectorInstance and
 * PutConnectorInstance each add a reference, and ReturnBackConnectorInstance takes one away,
 * removing and disconnecting the entry when its count reaches zero. QcConnectorContainer pairs a
 * connector with its count, and ConnectionParametersContainer is the dictionary key, matched by
 * parameter content rather than by instance. All three pool methods read and change the dictionary
 * under syncObject, so a lookup can never interleave with the removal of the same entry.
 */
namespace Torritix.QuickConnect.Server
{
    using Torritix.QuickConnect.QcProjects;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.Server.Execution;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CachedConnectorsPool : IQcConnectorPool
    {
        /// <summary>
        /// Only CacheDictionary of this cache is used; because keys match by content, a key built
        /// from any equal parameter collection finds the stored entry.
        /// </summary>
        private ThreadSafeCache<ConnectionParametersContainer, QcConnectorContainer> Connectors = new ThreadSafeCache<ConnectionParametersContainer, QcConnectorContainer>();

        private readonly static Logger log = LogManager.GetCurrentClassLogger();
        private readonly object syncObject = new object();

        public bool TryGetConnectorInstance(Connection connConfig, out IQcConnector connector)
        {
            connector = null;
            // A fresh key per call is enough, since the dictionary lookup goes through
            // ConnectionParametersContainer.Equals and GetHashCode and not through reference
            // identity.
            ConnectionParametersContainer cpc = new ConnectionParametersContainer(connConfig.ConnectionParameters);
            QcConnectorContainer qcc;

            // The lookup and the AddRef run under syncObject, so they cannot interleave with a
            // removal in ReturnBackConnectorInstance.
            lock (this.syncObject)
            {
                bool found = Connectors.CacheDictionary.TryGetValue(cpc, out qcc);

                if (found)
                {
                    connector = qcc.Connector;

                    // Each successful get adds one reference, which must be matched by one
                    // ReturnBackConnectorInstance call before the entry can be removed.
                    long refCount = qcc.AddRef();
                    log.Debug("(TryGetConnectorInstance) ConnectorId: {0}, ConnName: {1}, refCount: {2}", connConfig.ConnectorId, connConfig.Name, refCount);
                }

                return found;
            }
        }

        public bool ReturnBackConnectorInstance(Connection connConfig, IQcConnector connector)
        {
            ConnectionParametersContainer cpc = new ConnectionParametersContainer(connConfig.ConnectionParameters);
            QcConnectorContainer qcc;

            lock (this.syncObject)
            {
                bool found = Connectors.CacheDictionary.TryGetValue(cpc, out qcc);

                if (found)
                {
                    long refCount = qcc.Release();
                    log.Debug("(ReturnBackConnectorInstance) ConnectorId: {0}, ConnName: {1}, refCount: {2}", connConfig.ConnectorId, connConfig.Name, refCount);
                    // Zero means every put and get has been matched by a return; for example Put
                    // gives 1, TryGet gives 2, and two returns give 1 and then 0, removing the
                    // entry on the second.
                    if (refCount == 0)
                    {
                        Connectors.CacheDictionary.Remove(cpc);
                        // The connector passed in by the caller is disconnected, not
                        // qcc.Connector; after this a TryGetConnectorInstance with equal
                        // parameters misses and returns false.
                        connector.Disconnect();

                        log.Debug("Released!");
                    }
                }

                // False when no entry matches, and then nothing is released or disconnected.
                return found;
            }
        }

        public bool PutConnectorInstance(Connection connConfig, IQcConnector connector)
        {
            ConnectionParametersContainer cpc = new ConnectionParametersContainer(connConfig.ConnectionParameters);
            QcConnectorContainer qcc = new QcConnectorContainer(connector);

            lock (this.syncObject)
            {
                // The new container's count is raised to 1 before the key check, so a stored entry
                // starts out holding the caller's own reference.
                long refCount = qcc.AddRef();
                log.Debug("(PutConnectorInstance) ConnectorId: {0}, ConnName: {1}, refCount: {2}", connConfig.ConnectorId, connConfig.Name, refCount);
                // if the object didn't exist we will return the new one
                if (!Connectors.CacheDictionary.ContainsKey(cpc))
                {
                    Connectors.CacheDictionary[cpc] = qcc;
                    log.Debug("Connector container was added into the cache.");
                    return true;
                }
                else
                {
                    // When the key already exists, the new container and its count are discarded,
                    // the existing entry's count stays unchanged and the passed connector is not
                    // pooled.
                    log.Debug("Connector container was NOT added into the cache.");
                    return false;
                }
            }
        }
    }

    internal class QcConnectorContainer
    {
        /// <summary>
        /// Changed only through Interlocked, so AddRef and Release each return the new count
        /// atomically.
        /// </summary>
        private long refCounter = 0;

        public IQcConnector Connector { get; private set; }

        public QcConnectorContainer(IQcConnector connector)
        {
            this.Connector = connector;
        }

        public long AddRef()
        {
            return System.Threading.Interlocked.Increment(ref refCounter);
        }

        public long Release()
        {
            return System.Threading.Interlocked.Decrement(ref refCounter);
        }
    }

    public class ConnectionParametersContainer
    {
        /// <summary>
        /// Equals and GetHashCode both read this collection, so it must not be swapped or changed
        /// while the object is used as a dictionary key.
        /// </summary>
        public IConnectionParameterCollection ConnectionParameters { get; set; }

        public ConnectionParametersContainer(IConnectionParameterCollection connectionParameters)
        {
            this.ConnectionParameters = connectionParameters;
        }

        /// <summary>
        /// Equal when both hold the same parameter names and equal values; encrypted parameters
        /// are compared by their encrypted bytes, since their Value is only a mask.
        /// </summary>
        public override bool Equals(object obj)
        {
            ConnectionParametersContainer objContainer = obj as ConnectionParametersContainer;
            if (objContainer == null)
            {
                return false;
            }

            // Equal counts plus every name of obj being found here make the two name sets match,
            // given that names in a collection are unique.
            if (objContainer.ConnectionParameters.Count != this.ConnectionParameters.Count)
            {
                return false;
            }

            foreach (IConnectionParameter param in objContainer.ConnectionParameters)
            {
                string name = param.Name;
                if (!this.ConnectionParameters.Contains(name))
                 {
                    return false;
                }

                IConnectionParameter param2 = this.ConnectionParameters[name];
                // Thanks to short-circuiting, the casts to ConnectionParameter run only when param
                // is encrypted, and by then param2 is known to be encrypted too.
                if (param2.IsEncrypted != param.IsEncrypted || param2.Value != param.Value
                    || (param.IsEncrypted && !((ConnectionParameter)param).EncryptedValue.SequenceEqual(((ConnectionParameter)param2).EncryptedValue)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only the count is hashed; equal objects always hash alike, but every set of the same size falls into
        /// one bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ConnectionParameters.Count;
        }


    }
}
