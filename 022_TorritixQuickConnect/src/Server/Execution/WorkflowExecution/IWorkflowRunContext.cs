/*
 * Context for one workflow run. On top of the dynamic item store, it adds run identity, mode,
 * service, the workflow configuration and the step contexts to execute.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    interface IWorkflowRunContext : IDynamicRunContext
    {
        long RunId { get; }
        DateTime StartTime { get; }
        ExecutionMode Mode { get; }

        Guid ServiceId { get; }
        string ServiceName { get; }

        Workflow WorkflowConfig { get; }
        IEnumerable<IWorkflowStepRunContext> StepRunContextsToExecute { get; }

        bool IsScheduled { get; }
        bool IsQuickRun{ get; }
    }
}
