/*
 * Lists, in order, the jobs that apply a workflow step's results: copying both import storages
 * into their connector spaces, saving import stats, applying mapping when the linked pair has
 * rules, applying operations, notifying the source connector when it supports a sync status
 * handler, and running enabled post extensions. BuildExecutionPlan is an iterator, so each job is
 * created only when the caller advances to it. The configuration lookups below the first two
 * yields run only after those jobs have been handed out.
 */
using System.Collections.Generic;
using System.Linq;

using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs.CommonJobs;
using Torritix.QuickConnect.Server.Execution.MappingExecution;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    internal class ApplyModeWorkflowStepExecutionPlanBuilder : IExecutionPlanBuilder
    {
        #region Construction

        public ApplyModeWorkflowStepExecutionPlanBuilder(
            IWorkflowRunContext workflowRunContext,
            IWorkflowStepRunContext stepRunContext)
        {
            this.workflowRunContext = workflowRunContext;
            this.stepRunContext = stepRunContext;
        }

        #endregion

        #region Methods

        public IEnumerable<IExecutionBase> BuildExecutionPlan()
        {
            var sourceJob = new CopyDataToConnectorSpaceJob(
                this.stepRunContext.ExecutionStorage.SourceImportStorage,
                this.stepRunContext.SourceConnectorSpace);
            var targetJob = new CopyDataToConnectorSpaceJob(
                this.stepRunContext.ExecutionStorage.TargetImportStorage,
                this.stepRunContext.TargetConnectorSpace);

            // Source and target copies are wrapped in a single plan entry, so both are handed out
            // before the stats step.
            yield return new ParallelCopyDataToConnectorSpaceJob(sourceJob, targetJob);

            // Saves stats for each side from the same storage and connector space pair that was
            // just copied.
            yield return new ParallelExecutor<SaveImportedObjectsStatsJob>(
                new[]
                {
                    new SaveImportedObjectsStatsJob(
                    this.stepRunContext.ExecutionStorage.SourceImportStorage,
                    this.stepRunContext.SourceConnectorSpace),
                    new SaveImportedObjectsStatsJob(
                    this.stepRunContext.ExecutionStorage.TargetImportStorage,
                    this.stepRunContext.TargetConnectorSpace),
                });

            var stepConfig = this.stepRunContext.StepConfig;
            var executionStorage = this.stepRunContext.ExecutionStorage;
            var runConfiguration = executionStorage.RunConfiguration;
            var linkedObjectTypesPair = runConfiguration.ConnectionsPairConfiguration.LinkedObjectTypePairs[stepConfig.LinkedObjectTypesPairId];
            // With no mapping rules for this linked pair the mapping apply step is left out;
            // operations are applied either way.
            if (linkedObjectTypesPair.MappingRules.Count > 0)
            {
                yield return new ApplyMappingJob(this.stepRunContext.ServiceId, this.stepRunContext.ServiceName, executionStorage.RunConfiguration, executionStorage.MappingOperations, this.stepRunContext.MappingStorage.GetSubStorage(linkedObjectTypesPair.Id), linkedObjectTypesPair);
            }

            yield return new ApplyOperationsJob(this.stepRunContext);
            // The notification jobs are added only for a source connector that reports
            // SupportsSyncStatusHandler, and inside this branch the filtered and ambiguity notices
            // are always both sent.
            if (runConfiguration.SourceConnectorConfig.SupportsSyncStatusHandler)
            {
                yield return new NotifySourceConnectorAboutFilteredObjectsJob(executionStorage.SourceImportStorage, this.stepRunContext.SourceConnector);
                yield return new NotifySourceConnectorAboutAmbiguityObjectsJob(executionStorage, this.stepRunContext.SourceConnector);

                // Update steps report mapped objects and Provision steps report unmapped objects;
                // any other sync type adds no third notice.
                switch (stepConfig.StepSyncSettings.Type)
                {
                    case ServiceModel.Internal.SyncSettingsType.Update:
                        yield return new NotifySourceConnectorAboutMappedObjectsJob(executionStorage, this.stepRunContext.SourceConnector);
                        break;
                    case ServiceModel.Internal.SyncSettingsType.Provision:
                        yield return new NotifySourceConnectorAboutNotMappedObjectsJob(executionStorage, this.stepRunContext.SourceConnector);
                        break;
                }
            }

            // Keeps only enabled handlers set to run Post; the extension job comes last and is
            // skipped when none qualify.
            var postExtensions =
                (from o in stepConfig.ExtensionHandlers where o.IsEnabled && o.HandlingMethodSeq == ServiceModel.HandlingMethodsSeq.Post select o.ExtensionCommand).ToArray();

            if (postExtensions.Length > 0)
            {
                yield return new ExecuteExtensionsJob(postExtensions, this.workflowRunContext, this.stepRunContext);
            }
        }

        #endregion

        #region Variables

        private readonly IWorkflowRunContext workflowRunContext;
        private readonly IWorkflowStepRunContext stepRunContext;

        #endregion
    }
}
