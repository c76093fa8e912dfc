using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.Server.Execution.MappingExecution;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.Server.SyncHistory;
using Torritix.QuickConnect.ServerCommon;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Handlers that write the server's events (runs, password processing, sync history clearing,
    /// service lifecycle) to the system event log; the server attaches them to the event sources.
    /// </summary>
    internal interface IEventLogManager
    {
        void WorkflowsExecutionProgressHandler(object sender, WorkflowExecutionProgressEventArgs eventArgs);

        void WorkflowsOperationsHandler(object sender, WorkflowOperationEventArgs eventArgs);

        void WorkflowsMappingOperationsHandler(object sender, WorkflowMappingOperationEventArgs eventArgs);

        void MappingsExecutionProgressHandler(object sender, MappingExecutionProgressEventArgs eventArgs);

        void MappingsMappingOperationsHandler(object sender, MappingMappingOperationEventArgs eventArgs);

        void ServiceExecutionProgress(object sender, ServiceExecutionEventArgs eventArgs);

        void PasswordManagerOperationProgress(object sender, PasswordManagerOperationEventArgs eventArgs);

        void PasswordServiceOperationProgress(object sender, StatusEventArgs<ApplyRequestStatus> eventArgs);

        void PasswordServiceRequestProcessing(object sender, StatusEventArgs<BuildingRequestStatus> eventArgs);

        void SyncHistoryClearProgress(object sender, SyncHistoryClearEventArgs eventArgs);
    }
}
