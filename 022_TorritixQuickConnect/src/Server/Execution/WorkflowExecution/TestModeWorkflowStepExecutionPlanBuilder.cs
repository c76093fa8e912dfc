/*
 * Lists the jobs that prepare a workflow step before anything is applied: enabled pre extensions,
 * a paired source and target import, mapping data preparation when the linked pair has rules, the
 * mapping job, and operation calculation. For each side CreateImportJob picks an import by fixed
 * priority. It tries a storage another step already imported through the import optimizer, then
 * the connector space in quick runs, then a delta import, and finally a full or duplicate-anchor
 * import. The storages of previously executed steps feed both the connection caches used in
 * mapping preparation and the operation calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs.CommonJobs;

using Connection = Torritix.QuickConnect.ServiceModel.Internal.Connection;
using DeltaImportOptions = Torritix.QuickConnect.ServiceModel.Internal.DeltaImportOptions;
using IWorkflowStepRunConfiguration = Torritix.QuickConnect.ServiceModel.Internal.IWorkflowStepRunConfiguration;
using LinkedObjectTypesPair = Torritix.QuickConnect.ServiceModel.Internal.LinkedObjectTypesPair;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    internal class TestModeWorkflowStepExecutionPlanBuilder : IExecutionPlanBuilder
    {
        #region Construction

        /// <summary>
        /// Runs without quick run by passing false; the full-mode builder uses this constructor.
        /// </summary>
        public TestModeWorkflowStepExecutionPlanBuilder(
            IWorkflowRunContext workflowRunContext,
            IWorkflowStepRunContext stepRunContext,
            IImportOptimizer importOptimizer,
            IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
            :this(workflowRunContext, stepRunContext, importOptimizer, previouslyExecutedStepsStorages, false)
        {
        }

        /// <summary>
        /// isQuickRun is stored for CreateImportJob; the other arguments are kept as given and read
        /// when the plan is enumerated.
        /// </summary>
        public TestModeWorkflowStepExecutionPlanBuilder(
            IWorkflowRunContext workflowRunContext,
            IWorkflowStepRunContext stepRunContext,
            IImportOptimizer importOptimizer,
            IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages,
            bool isQuickRun)
        {
            this.workflowRunContext = workflowRunContext;
            this.stepRunContext = stepRunContext;
            this.importOptimizer = importOptimizer;
            this.previouslyExecutedStepsStorages = previouslyExecutedStepsStorages;
            this.isQuickRun = isQuickRun;
        }

        #endregion

        #region Methods

        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            var stepConfig = this.stepRunContext.StepConfig;

            // These flags are passed negated to the storage and delta import jobs in
            // CreateImportJob.
            var isSourceReferencedObjectRulesUsed = UsedObjectTypesCalculator.IsSourceReferencedObjectRulesUsed(stepConfig);
            var isTargetReferencedObjectRulesUsed = UsedObjectTypesCalculator.IsTargetReferencedObjectRulesUsed(stepConfig);
            var preExtensions =
                (from o in stepConfig.ExtensionHandlers where o.IsEnabled && o.HandlingMethodSeq == ServiceModel.HandlingMethodsSeq.Pre select o.ExtensionCommand).ToArray();
            // Pre extensions are handed out before the import jobs are even created, because this
            // iterator builds each later job only when the caller advances past that yield.
            if (preExtensions.Length > 0)
            {
                yield return new ExecuteExtensionsJob(preExtensions, this.workflowRunContext, this.stepRunContext);
            }

            var executionStorage = this.stepRunContext.ExecutionStorage;
            var runConfiguration = executionStorage.RunConfiguration;
            // Both import jobs are created before the paired job is yielded, and each consults the
            // import optimizer at this point.
            IExecutionBase sourceImportJob = this.CreateImportJob(
                runConfiguration.SourceConnection,
                stepConfig.SourceObjectType,
                stepConfig.SourceDeltaImportOptions,
                executionStorage.SourceImportStorage,
                this.stepRunContext.SourceConnector,
                this.stepRunContext.SourceConnectorSpace,
                isSourceReferencedObjectRulesUsed,
                runConfiguration.SourceConnectorConfig.SupportsCascadeImport);
            IExecutionBase targetImportJob = this.CreateImportJob(
                runConfiguration.TargetConnection,
                stepConfig.TargetObjectType,
                stepConfig.TargetDeltaImportOptions,
                executionStorage.TargetImportStorage,
                this.stepRunContext.TargetConnector,
                this.stepRunContext.TargetConnectorSpace,
                isTargetReferencedObjectRulesUsed,
                runConfiguration.TargetConnectorConfig.SupportsCascadeImport);
            
            // Import data
            yield return new ExecutionJobs.ParallelImportJob(sourceImportJob, targetImportJob);

            var linkedObjectTypesPair = runConfiguration.ConnectionsPairConfiguration.LinkedObjectTypePairs[stepConfig.LinkedObjectTypesPairId];
            // Mapping data preparation is skipped without rules, but MappingJob is always added
            // with the pair's own sub-storage and the shared sub-storages.
            if (linkedObjectTypesPair.MappingRules.Count > 0)
            {
                // Source and target contexts are built here, only when rules exist, from this
                // step's run configuration.
                yield return new PrepareMappingDataJob(executionStorage.MappingOperations, linkedObjectTypesPair, this.GetConnectionContextes(linkedObjectTypesPair, this.stepRunContext, this.stepRunContext.ExecutionStorage.RunConfiguration));
            }

            yield return new ExecutionJobs.MappingJob(
                executionStorage.MappingOperations,
                this.stepRunContext.MappingStorage.GetSubStorage(linkedObjectTypesPair.Id),
                this.stepRunContext.GetSharedMappingSubStorages(linkedObjectTypesPair), linkedObjectTypesPair);
            // Operations are calculated with the storages of previously executed steps, as are the
            // connection caches built in GetConnectionContextes.
            yield return new CalculateOperationsJob(this.stepRunContext, this.previouslyExecutedStepsStorages);
        }

        #endregion

        #region Impelmentation

        private IExecutionBase CreateImportJob(
            Connection connection,
            string objectType,
            DeltaImportOptions deltaOptions,
            IImportExecutionStorage storage,
            IQcConnectorConnection connector,
            IConnectorSpace connectorSpace,
            bool isReferencedObjectRulesUsed,
            bool supportsCascadeImport)
        {
            // A storage cached by another step for the same connection and object type wins over
            // every import; null comes back for cookie-pinned delta options or a cache miss.
            var storageForImport = this.importOptimizer.TryGetSourceImportStorage(connection.Id, objectType, deltaOptions);
            if (storageForImport != null)
            {
                return new ImportFromImportExecutionStorageJob(storageForImport, storage, !isReferencedObjectRulesUsed);
            }

            // The connector-space shortcut is tried only in quick runs, and only when the job
            // reports that import is available; otherwise the search continues.
            if (this.isQuickRun)
            {
                var importFromConnectorSpaceJob = new ImportFromConnectorSpaceJob(storage, connectorSpace);
                if (importFromConnectorSpaceJob.IsImportAvailable)
                {
                    return importFromConnectorSpaceJob;
                }
            }
            
            // Example: no cached storage, quick run off, UseDeltaImport true but
            // IsDeltaImportAvailable false; this block returns nothing and the choice falls to the
            // general import below.
            if (deltaOptions.UseDeltaImport)
            {
                var deltaImportJob = new DeltaImportJob(
                    connector,
                    storage,
                    deltaOptions,
                    connectorSpace,
                    !isReferencedObjectRulesUsed);
                if (deltaImportJob.IsDeltaImportAvailable)
                {
                    return deltaImportJob;
                }
            }

            // A plain full import is chosen only when duplicate anchors are an error, on a connector
            // without cascade import; every other case uses the import that handles duplicate
            // anchors.
            var generalJob = connection.DupAnchorStrategy == ServiceModel.Internal.AnchorStrategy.Error && !supportsCascadeImport ?
                (IExecutionBase)new FullImportJob(connector, storage) : new ConsiderDuplicateAnchorImportJob(connector, storage);
            
            return generalJob;
        }

        private Dictionary<Guid, ConnectionContext> GetConnectionContextes(
            LinkedObjectTypesPair linkedObjectTypesPair,
            IWorkflowStepRunContext runContext,
            ServiceModel.Internal.IWorkflowStepRunConfiguration runConfig)
        {
            // Checks run before any object is built, so a null argument leaves no partial
            // dictionary.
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

            // Returns two entries keyed by connection id, each pairing a connection with its
            // config, connector, used-attribute schema provider and a cache over its connector
            // space, import storage and earlier step storages.
            var contexts = new Dictionary<Guid, ConnectionContext>();
            // Each side's schema provider combines its used attributes, attributes for import and
            // the connection's unique id attributes.
            var sourceSchemaProvider = new DictionaryBasedUsedSchemaProvider(runConfig.SourceUsedAttributes, runConfig.SourceAttributesForImport, runConfig.SourceConnection.UniqueIdAttributes);
            var targetSchemaProvider = new DictionaryBasedUsedSchemaProvider(runConfig.TargetUsedAttributes, runConfig.TargetAttributesForImport, runConfig.TargetConnection.UniqueIdAttributes);
            var sourceCache = new ConnectionCache(runContext.SourceConnectorSpace, runContext.ExecutionStorage.SourceImportStorage, this.previouslyExecutedStepsStorages);
            var targetCache = new ConnectionCache(runContext.TargetConnectorSpace, runContext.ExecutionStorage.TargetImportStorage, this.previouslyExecutedStepsStorages);
            var sourceContext = new ConnectionContext(runConfig.SourceConnection, runConfig.SourceConnectorConfig, runContext.SourceConnector, sourceSchemaProvider, sourceCache);
            var targetContext = new ConnectionContext(runConfig.TargetConnection, runConfig.TargetConnectorConfig, runContext.TargetConnector, targetSchemaProvider, targetCache);
            // Dictionary.Add throws ArgumentException if source and target share one connection
            // id.
            contexts.Add(runConfig.SourceConnection.Id, sourceContext);
            contexts.Add(runConfig.TargetConnection.Id, targetContext);
            return contexts;
        }

        #endregion

        #region Variables

        private readonly IWorkflowRunContext workflowRunContext;
        private readonly IWorkflowStepRunContext stepRunContext;
        private readonly IImportOptimizer importOptimizer;
        /// <summary>
        /// Shared by both connection caches and by CalculateOperationsJob, passed on as the same
        /// list instance.
        /// </summary>
        private readonly IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages;
        private bool isQuickRun;
        #endregion
    }
}
