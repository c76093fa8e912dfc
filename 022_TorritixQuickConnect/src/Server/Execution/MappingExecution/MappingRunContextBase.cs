/*
 * Supplies the shared context of a mapping run. Run metadata and counters are read straight from
 * the sync history run that a subclass provides. Connectors, connector spaces and mapping
 * substorages are resolved through the four injected internal managers and caches, using the
 * subclass's run configuration. Those four properties must be assigned before any member that uses
 * them is read. The two substorage properties are built on first read under a lock on the instance
 * and then reused, so later changes to the configuration do not reach them.
 */
using System;
using System.Collections.Generic;

using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    /// <summary>
    /// Subclasses decide where the history run and run configuration come from, and which mode and
    /// execution storage apply. Everything here only reads through those abstract members.
    /// </summary>
    internal abstract class MappingRunContextBase : IMappingRunContext
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private IMappingSubStorage mappingSubStorage;
        private ISharedMappingSubStorage[] sharedMappingSubStorages;

        #region Public members

        /// <summary>
        /// This property and the metadata properties below read the subclass's history run on every
        /// call. Where a subclass creates that run lazily, the first read of any of them can
        /// trigger its creation.
        /// </summary>
        public long RunId
        {
            get
            {
                return MappingSyncHistoryRun.RunId;
            }
        }

        // members of SyncHistoryRun

        public DateTime StartTime
        {
            get
            {
                return MappingSyncHistoryRun.StartTime;
            }
        }

        public bool IsScheduled
        {
            get
            {
                return MappingSyncHistoryRun.IsScheduled;
            }
        }

        public Guid ServiceId
        {
            get
            {
                return MappingSyncHistoryRun.ServiceId;
            }
        }

        public string ServiceName
        {
            get
            {
                return MappingSyncHistoryRun.ServiceName;
            }
        }

        public bool IsUnmappingRun
        {
            get
            {
                return MappingSyncHistoryRun.IsUnmappingRun;
            }
        }

        public bool IsQuickRun
        {
            get
            {
                return MappingSyncHistoryRun.IsQuickRun;
            }
        }

        public Guid LinkedConnectionsPairId
        {
            get
            {
                return MappingSyncHistoryRun.LinkedConnectionsPairId;
            }
        }

        public Guid LinkedObjectTypesPairId
        {
            get
            {
                return MappingSyncHistoryRun.LinkedObjectTypesPairId;
            }
        }

        public Guid Connection1Id
        {
            get
            {
                return MappingSyncHistoryRun.Connection1Id;
            }
        }

        public Guid Connection2Id
        {
            get
            {
                return MappingSyncHistoryRun.Connection2Id;
            }
        }

        public string ConnectionName(Guid connectionId)
        {
            return MappingSyncHistoryRun.ConnectionName(connectionId);
        }

        public string ObjectType(Guid connectionId)
        {
            return MappingSyncHistoryRun.ObjectType(connectionId);
        }

        public QcCounterCollection InitialCounters
        {
            get
            {
                return MappingSyncHistoryRun.Counters;
            }
        }

        /// <summary>
        /// Looks up both the connection record and its connector configuration in the run
        /// configuration by the same id, then lets the cache supply the connector for that pair.
        /// </summary>
        public IQcConnectorConnection Connector(Guid connectionId)
        {
            return ConnectedConnectorsCache.GetConnector(
                RunConfiguration.Connection(connectionId),
                RunConfiguration.ConnectorConfig(connectionId));
        }

        /// <summary>
        /// Unlike Connector, this uses only the connection id and does not consult the run
        /// configuration.
        /// </summary>
        public IConnectorSpace ConnectorSpace(Guid connectionId)
        {
            return ConnectorSpacesCache.GetConnectorSpace(connectionId);
        }

        public IMappingSubStorage MappingSubStorage
        {
            get
            {
                // The check outside the lock means reads after the first do not lock. The repeated
                // check inside keeps a thread that waited on the lock from creating a second
                // substorage.
                if (mappingSubStorage == null)
                {
                    lock (this)
                    {
                        if (mappingSubStorage == null)
                        {
                            // This needs RunConfiguration, so in a subclass this read can trigger
                            // building the configuration.
                            mappingSubStorage = MappingStorageManager.GetMappingSubStorage(
                                RunConfiguration.LinkedTypesPairConfiguration,
                                true);
                        }
                    }
                }

                return mappingSubStorage;
            }
        }

        public IEnumerable<IQcConnectorConnection> ConnectedConnectors
        {
            get
            {
                return ConnectedConnectorsCache;
            }
        }

        public ISharedMappingSubStorage[] SharedMappingSubStorages
        {
            get
            {
                if (sharedMappingSubStorages == null)
                {
                    lock (this)
                    {
                        if (sharedMappingSubStorages == null)
                        {
                            // Create shared substorages and compile a list of the valid ones.
                            var sharedMappingSettingsCollection = RunConfiguration.LinkedTypesPairConfiguration.SharedMappingSettingsCollection;
                            // The array keeps one slot per settings entry, in the same order. A
                            // slot whose storage cannot be obtained stays null, so callers see a
                            // gap at that index rather than a shorter array. For example, with
                            // three settings where only the second fails, the result is [s0, null,
                            // s2].
                            var storages = new ISharedMappingSubStorage[sharedMappingSettingsCollection.Count];
                            for (int i = 0; i < sharedMappingSettingsCollection.Count; ++i)
                            {
                                SharedMappingSettings currentSharedMappingSettings = sharedMappingSettingsCollection[i];

                                ISharedMappingSubStorage currentSharedMappingSubStorage = null;
                                if (MappingStorageManager.TryGetSharedMappingSubStorage(currentSharedMappingSettings, out currentSharedMappingSubStorage))
                                {
                                    storages[i] = currentSharedMappingSubStorage;
                                }
                            }

                            // The field is assigned only once the loop completes. If the loop
                            // throws, the field stays null and the next read retries the whole
                            // build.
                            sharedMappingSubStorages = storages;
                        }
                    }
                }

                return sharedMappingSubStorages;
            }
        }

        /// <summary>
        /// These are set from outside after construction, and the members above use them without
        /// null checks.
        /// </summary>
        internal IExecutionStorageManager ExecutionStorageManager { get; set; }

        internal IMappingStorageManager MappingStorageManager { get; set; }

        internal ConnectorSpacesCache ConnectorSpacesCache { get; set; }

        internal ConnectedConnectorsCache ConnectedConnectorsCache { get; set; }

        #endregion Public members

        public abstract ExecutionMode Mode { get; }

        public abstract IMappingExecutionStorage ExecutionStorage { get; }

        #region Protected members

        protected abstract IMappingSyncHistoryRun MappingSyncHistoryRun { get; }

        protected abstract IMappingRunConfiguration RunConfiguration { get; }

        #endregion
    }
}
