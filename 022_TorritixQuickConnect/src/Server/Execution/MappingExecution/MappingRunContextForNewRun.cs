/*
 * Provides the context for starting a new mapping run from a linked object types pair and run
 * flags. It creates the sync history run, the run configuration and the execution storage, each on
 * first read and under a lock on the instance. Reading ExecutionStorage pulls in the other two,
 * because the storage is created from the run id, which comes from the history run, and from the
 * configuration. The internal caches and managers, including those of the base class, must be set
 * before any of these reads.
 */
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.SyncHistory;
using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    internal class MappingRunContextForNewRun : MappingRunContextBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly ExecutionMode mode;
        private readonly LinkedObjectTypesPair typesPair;
        private readonly bool isScheduledRun;
        private readonly bool isUnmappingRun;
        private readonly bool isQuickRun;
        private IMappingSyncHistoryRun syncHistoryRun;
        private IMappingRunConfiguration runConfiguration;
        private IMappingExecutionStorage executionStorage;

        /// <summary>
        /// Stores the inputs only. No history record, configuration or storage exists until a
        /// member that needs one is read.
        /// </summary>
        public MappingRunContextForNewRun(
            LinkedObjectTypesPair typesPair,
            ExecutionMode mode,
            bool isScheduledRun,
            bool isUnmappingRun,
            bool isQuickRun)
        {
            this.typesPair = typesPair;
            this.mode = mode;
            this.isScheduledRun = isScheduledRun;
            this.isUnmappingRun = isUnmappingRun;
            this.isQuickRun = isQuickRun;
        }

        public override ExecutionMode Mode
        {
            get
            {
                return mode;
            }
        }

        public override IMappingExecutionStorage ExecutionStorage
        {
            get
            {
                if (executionStorage == null)
                {
                    lock (this)
                    {
                        if (executionStorage == null)
                        {
                            // This runs while holding the lock, and CreateExecutionStorage reads
                            // RunId and RunConfiguration, which take the same lock. That works
                            // because a thread may re-enter a lock it already holds.
                            executionStorage = CreateExecutionStorage();
                        }
                    }
                }

                return executionStorage;
            }
        }

        internal ISyncHistoryManager SyncHistoryManager { get; set; }

        internal ConnectionsCache ConnectionsCache { get; set; }
        
        internal ConnectorConfigsCache ConnectorConfigsCache { get; set; }

        internal UsedAttributesCache UsedAttributesCache { get; set; }

        #region Protected members

        protected override IMappingSyncHistoryRun MappingSyncHistoryRun
        {
            get
            {
                if (syncHistoryRun == null)
                {
                    lock (this)
                    {
                        if (syncHistoryRun == null)
                        {
                            // Connections are fetched from the cache by the ids in the types pair,
                            // and CreateRunConfiguration fetches them again the same way.
                            Connection connection1 = ConnectionsCache.GetConnection(typesPair.Connection1Id);
                            Connection connection2 = ConnectionsCache.GetConnection(typesPair.Connection2Id);

                            // Creating the history run is what gives this context its RunId, so
                            // reading any base metadata property first triggers this call.
                            syncHistoryRun = SyncHistoryManager.CreateMappingRun(
                                typesPair,
                                connection1,
                                connection2,
                                isScheduledRun,
                                isUnmappingRun,
                                isQuickRun);
                        }
                    }
                }

                return syncHistoryRun;
            }
        }

        protected override IMappingRunConfiguration RunConfiguration
        {
            get
            {
                if (runConfiguration == null)
                {
                    lock (this)
                    {
                        if (runConfiguration == null)
                        {
                            runConfiguration = CreateRunConfiguration();
                        }
                    }
                }

                return runConfiguration;
            }
        }

        private IMappingRunConfiguration CreateRunConfiguration()
        {
            var config = new MappingRunConfigurationImpl();

            // Both sides are filled by the same steps, each keyed by that side's connection.
            config.LinkedTypesPairConfiguration = typesPair;
            // Setting connection1
            Connection connection1 = ConnectionsCache.GetConnection(typesPair.Connection1Id);
            QcConnectorInfo connectorConfig1 = ConnectorConfigsCache.GetConnectorConfig(connection1);
            // The object type for this side is looked up in the pair by connection id. The
            // resulting used attributes supply both the schema and the attributes to import for
            // that side.
            UsedAttributes usedAttributes1 = UsedAttributesCache.GetUsedAttributes(typesPair.ObjectType[connection1.Id], connection1, connectorConfig1);
            AttributeSchemaCollection usedAttributesSchema1 = usedAttributes1.UsedAttributesSchema;
            QcAttributeNameCollection attributesForImport1 = usedAttributes1.AttributesForImport;
            config.SetOneSideConfig(connection1, connectorConfig1, usedAttributesSchema1, attributesForImport1);

            // Setting connection2
            Connection connection2 = ConnectionsCache.GetConnection(typesPair.Connection2Id);
            QcConnectorInfo connectorConfig2 = ConnectorConfigsCache.GetConnectorConfig(connection2);
            UsedAttributes usedAttributes2 = UsedAttributesCache.GetUsedAttributes(typesPair.ObjectType[connection2.Id], connection2, connectorConfig2);
            AttributeSchemaCollection usedAttributesSchema2 = usedAttributes2.UsedAttributesSchema;
            QcAttributeNameCollection attributesForImport2 = usedAttributes2.AttributesForImport;
            config.SetOneSideConfig(connection2, connectorConfig2, usedAttributesSchema2, attributesForImport2);

            return config;
        }

        #endregion

        private IMappingExecutionStorage CreateExecutionStorage()
        {
            // Reading the run id and configuration here builds the history run and the
            // configuration if they do not exist yet.
            return ExecutionStorageManager.CreateNewMappingExecutionStorage(this.RunId, this.RunConfiguration);
        }
    }
}
