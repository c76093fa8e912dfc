/*
 * Tells the source connector that each object left unmatched on the source connection is not
 * mapped. Execute asks the step's mapping operations for the not-mapped objects of the source
 * connection id and feeds them through the base class's stoppable loop to NotifySourceConnector,
 * one status per object.
 */
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    internal class NotifySourceConnectorAboutNotMappedObjectsJob : AsyncIterationExecutor<SystemEntry>
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IWorkflowStepExecutionStorage workflowStepStorage;
        private readonly IQcConnectorConnection sourceConnector;

        public NotifySourceConnectorAboutNotMappedObjectsJob(IWorkflowStepExecutionStorage workflowStepStorage, IQcConnectorConnection sourceConnector)
        {
            this.workflowStepStorage = workflowStepStorage;
            this.sourceConnector = sourceConnector;
        }

        public override void Execute()
        {
            ExecuteWith(workflowStepStorage.MappingOperations.GetNotMappedObjects(workflowStepStorage.RunConfiguration.StepConfig.SourceConnectionId), NotifySourceConnector);
        }

        private void NotifySourceConnector(SystemEntry notMappedObject)
        {
            // The status carries only the entry and NotMapped, the same pair the ambiguity and
            // filtered jobs send.
            var objectSyncStatus = new ObjectSyncStatus(notMappedObject, SyncStatusType.NotMapped);
            sourceConnector.HandleObjectSyncStatus(objectSyncStatus);
        }
    }
}
