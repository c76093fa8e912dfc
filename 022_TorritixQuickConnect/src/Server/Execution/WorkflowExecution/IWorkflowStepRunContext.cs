/*
 * Context for one workflow step run, tied to its workflow run by WorkflowRunId. It pairs a source
 * side and a target side, each with a connection name, connector and connector space. It also adds
 * the step configuration, starting counters, step execution storage and mapping storage.
 */
using System;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    interface IWorkflowStepRunContext : IDynamicRunContext
    {
        long WorkflowRunId { get; }
        long StepRunId { get; }
        DateTime StartTime { get; }
        ExecutionMode Mode { get; }

        Guid ServiceId { get; }
        string ServiceName { get; }

        WorkflowStep StepConfig { get; }
        string SourceConnectionName { get; }
        string TargetConnectionName { get; }

        QcCounterCollection InitialCounters { get; }
		
        IWorkflowStepExecutionStorage ExecutionStorage { get; }

        IQcConnectorConnection SourceConnector { get; }
        IQcConnectorConnection TargetConnector { get; }

        IConnectorSpace SourceConnectorSpace { get; }
        IConnectorSpace TargetConnectorSpace { get; }
        IMappingStorage MappingStorage { get; }

        /// <summary>
        /// Shared sub-storages are chosen per linked object-type pair rather than fixed for the
        /// step.
        /// </summary>
        ISharedMappingSubStorage[] GetSharedMappingSubStorages(LinkedObjectTypesPair linkedObjectTypesPair);
    }
}
