/*
 * Tells the source connector, object by object, that each ambiguity object recorded for the step's
 * source connection was not mapped. Execute fetches these objects from the step's mapping
 * operations and hands them to the stoppable loop of AsyncIterationExecutor, which calls
 * NotifySourceConnector once per object.
 */
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    internal class NotifySourceConnectorAboutAmbiguityObjectsJob : AsyncIterationExecutor<SystemEntry>
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IWorkflowStepExecutionStorage workflowStepStorage;
        private readonly IQcConnectorConnection sourceConnector;

        public NotifySourceConnectorAboutAmbiguityObjectsJob(IWorkflowStepExecutionStorage workflowStepStorage, IQcConnectorConnection sourceConnector)
        {
            this.workflowStepStorage = workflowStepStorage;
            this.sourceConnector = sourceConnector;
        }

        public override void Execute()
        {
            ExecuteWith(workflowStepStorage.MappingOperations.GetAmbiguityObjects(workflowStepStorage.RunConfiguration.StepConfig.SourceConnectionId), NotifySourceConnector);
        }

        private void NotifySourceConnector(SystemEntry ambiguityObject)
        {
            // Ambiguity objects get the same NotMapped status as plain unmatched objects; the
            // connector is sent no separate ambiguity status here.
            var objectSyncStatus = new ObjectSyncStatus(ambiguityObject, SyncStatusType.NotMapped);
            sourceConnector.HandleObjectSyncStatus(objectSyncStatus);
        }
    }
}
