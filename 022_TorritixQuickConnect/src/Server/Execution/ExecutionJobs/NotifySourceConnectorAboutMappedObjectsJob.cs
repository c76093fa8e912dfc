/*
 * Tells the source connector which objects are mapped, one mapping operation at a time. Execute
 * walks all mapping operations of the step in the base class's stoppable loop, and each operation
 * produces a Mapped status for its source-side object.
 */
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    internal class NotifySourceConnectorAboutMappedObjectsJob : AsyncIterationExecutor<IMappingOperation>
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IWorkflowStepExecutionStorage workflowStepStorage;
        private readonly IQcConnectorConnection sourceConnector;

        public NotifySourceConnectorAboutMappedObjectsJob(IWorkflowStepExecutionStorage workflowStepStorage, IQcConnectorConnection sourceConnector)
        {
            this.workflowStepStorage = workflowStepStorage;
            this.sourceConnector = sourceConnector;
        }

        public override void Execute()
        {
            ExecuteWith(workflowStepStorage.MappingOperations.GetAllMappingOperations(), NotifySourceConnector);
        }

        private void NotifySourceConnector(IMappingOperation mappingOperation)
        {
            // A mapping operation's Object is indexed by connection id; the source connection id
            // picks the source system's entry, so the connector receives its own object rather
            // than the target's.
            var objectSyncStatus = new ObjectSyncStatus(mappingOperation.Object[workflowStepStorage.RunConfiguration.StepConfig.SourceConnectionId], SyncStatusType.Mapped);
            sourceConnector.HandleObjectSyncStatus(objectSyncStatus);
        }
    }
}
