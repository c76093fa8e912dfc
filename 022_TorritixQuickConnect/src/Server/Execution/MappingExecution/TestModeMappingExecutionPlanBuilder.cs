/*
 * Test-mode plans import both connections' objects and then compute mapping or unmapping
 * operations into the execution storage. The mapping plan runs both imports as one parallel step.
 * When the linked object type pair has mapping rules, it then prepares mapping data using a
 * connection context built for each connection, and it always ends with a MappingJob. The
 * unmapping plan runs the same parallel import followed by an UnmappingJob. Import jobs come from
 * GetImportJob in the shared base class.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ExecutionStorage;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    /// <summary>
    /// Test part of a mapping run, used alone or as the first half of full mode.
    /// </summary>
    internal class TestModeMappingExecutionPlanBuilder : TestModeMappingExecutionPlanBuilderBase, IExecutionPlanBuilder
    {
        private readonly IMappingRunContext runContext;

        public TestModeMappingExecutionPlanBuilder(IMappingRunContext runContext)
        {
            this.runContext = runContext;
        }

        /// <summary>
        /// Lazy like the other builders; the pair configuration is read only when the consumer asks
        /// for the step after the import.
        /// </summary>
        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            var executionStorage = runContext.ExecutionStorage;

            // Both connections are imported in a single step that comes before any data
            // preparation or mapping.
            yield return new ParallelImportJob(GetImportJob(runContext.Connection1Id, executionStorage, runContext),
                                               GetImportJob(runContext.Connection2Id, executionStorage, runContext));

            var linkedObjectTypesPair = executionStorage.RunConfiguration.LinkedTypesPairConfiguration;

            // With zero rules the preparation step is left out, but the MappingJob below is still
            // yielded, so the plan has two steps instead of three.
            if (linkedObjectTypesPair.MappingRules.Count > 0)
            {
                yield return
                    new PrepareMappingDataJob(executionStorage.MappingOperations, linkedObjectTypesPair,
                                              GetConnectionContextes(linkedObjectTypesPair, runContext, executionStorage.RunConfiguration));
            }
            // Besides this run's sub-storage, the job also receives the context's shared mapping
            // sub-storages.
            yield return new MappingJob(executionStorage.MappingOperations, runContext.MappingSubStorage, runContext.SharedMappingSubStorages, linkedObjectTypesPair);

        }

        /// <summary>
        /// Builds what the preparation step needs for one connection. A schema provider combines
        /// the connection's used attributes, attributes for import and unique-id attributes; a
        /// cache sits over its connector space and import storage; and the context adds the
        /// configured connection, connector configuration and live connector. A null context or
        /// configuration throws ArgumentNullException before any lookup.
        /// </summary>
        private ConnectionContext GetConnectionContext(Guid connectionId, IMappingRunContext runContext, IMappingRunConfiguration runConfig)
        {
            if (runContext == null)
            {
                throw new ArgumentNullException("runContext");
            }
            if (runConfig == null)
            {
                throw new ArgumentNullException("runConfig");
            }
            var usedSchemaProvider = new DictionaryBasedUsedSchemaProvider(runConfig.UsedAttributes(connectionId),
                                                                           runConfig.AttributesForImport(connectionId),
                                                                           runConfig.Connection(connectionId).
                                                                               UniqueIdAttributes);
            var connectionCache = new ConnectionCache(runContext.ConnectorSpace(connectionId),
                                                      runContext.ExecutionStorage.GetImportStorage(connectionId),
                                                      null);
            return new ConnectionContext(runConfig.Connection(connectionId), runConfig.ConnectorConfig(connectionId),
                                         runContext.Connector(connectionId), usedSchemaProvider, connectionCache);
        }

        /// <summary>
        /// Keys come from the pair configuration's connection ids, not from the run context. If
        /// both ids are equal, the collection initializer adds the same key twice and Dictionary
        /// throws ArgumentException.
        /// </summary>
        private Dictionary<Guid, ConnectionContext> GetConnectionContextes(LinkedObjectTypesPair linkedObjectTypesPair, IMappingRunContext runContext, IMappingRunConfiguration runConfig)
        {
            if (linkedObjectTypesPair == null)
            {
                throw new ArgumentNullException("linkedObjectTypesPair");
            }
            if (runContext == null)
            {
                throw new ArgumentNullException("runContext");
            }
            if (runConfig == null)
            {
                throw new ArgumentNullException("runConfig");
            }
            return new Dictionary<Guid, ConnectionContext>
                       {
                           {linkedObjectTypesPair.Connection1Id, GetConnectionContext(linkedObjectTypesPair.Connection1Id, runContext,runConfig)},
                           {linkedObjectTypesPair.Connection2Id, GetConnectionContext(linkedObjectTypesPair.Connection2Id, runContext,runConfig)}
                       };
        }
    }

    /// <summary>
    /// Test part of an unmapping run; it shares the import step with the mapping builder.
    /// </summary>
    internal class TestModeUnmappingExecutionPlanBuilder : TestModeMappingExecutionPlanBuilderBase, IExecutionPlanBuilder
    {
        private readonly IMappingRunContext runContext;

        public TestModeUnmappingExecutionPlanBuilder(IMappingRunContext runContext)
        {
            this.runContext = runContext;
        }

        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            var executionStorage = runContext.ExecutionStorage;

            yield return new ParallelImportJob(GetImportJob(runContext.Connection1Id, executionStorage, runContext),
                                               GetImportJob(runContext.Connection2Id, executionStorage, runContext));
            var linkedObjectTypesPair = executionStorage.RunConfiguration.LinkedTypesPairConfiguration;

            // Unlike the mapping plan, there is no rule check or preparation step; unmapping
            // follows the import directly.
            yield return new UnmappingJob(executionStorage.MappingOperations, runContext.MappingSubStorage, linkedObjectTypesPair);
        }
    }
}
