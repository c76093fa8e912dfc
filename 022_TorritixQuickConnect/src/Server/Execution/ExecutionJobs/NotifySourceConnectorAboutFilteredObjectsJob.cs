/*
 * Tells the source connector that each object the source import storage filtered out is not
 * mapped. Unlike the sibling jobs, the list comes from import storage rather than the step's
 * mapping operations, and it is fetched without a connection id; each object passes through the
 * base class's stoppable loop to NotifySourceConnector.
 */
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    internal class NotifySourceConnectorAboutFilteredObjectsJob : AsyncIterationExecutor<SystemEntry>
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IImportExecutionStorage sourceImportStorage;
        private readonly IQcConnectorConnection sourceConnector;

        public NotifySourceConnectorAboutFilteredObjectsJob(IImportExecutionStorage sourceImportStorage, IQcConnectorConnection sourceConnector)
        {
            this.sourceImportStorage = sourceImportStorage;
            this.sourceConnector = sourceConnector;
        }

        public override void Execute()
        {
            ExecuteWith(sourceImportStorage.GetAllFilteredObjects(), NotifySourceConnector);
        }

        private void NotifySourceConnector(SystemEntry filteredObject)
        {
            // Filtered objects are reported with the NotMapped status, the same status the
            // not-mapped and ambiguity jobs send.
            var objectSyncStatus = new ObjectSyncStatus(filteredObject, SyncStatusType.NotMapped);
            sourceConnector.HandleObjectSyncStatus(objectSyncStatus);
        }
    }
}
