/*
 * Declares creation, lookup, existence checks, enumeration and removal of two kinds of execution
 * storage. Workflow-step storages are addressed by a workflow run id plus a step run id, and
 * mapping storages by a single run id.
 */
namespace Torritix.QuickConnect.ExecutionStorage
{
    using System.Collections.Generic;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IExecutionStorageManager
    {
        /// <summary>
        /// Creation also takes the run configuration, while lookups, existence checks and removal
        /// need only the ids.
        /// </summary>
        IWorkflowStepExecutionStorage CreateNewWorkflowStepExecutionStorage(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration);

        IWorkflowStepExecutionStorage GetWorkflowStepExecutionStorage(long workflowRunId, long stepRunId);

        bool IsWorkflowStepExecutionStorageExists(long workflowRunId, long stepRunId);

        IEnumerable<IWorkflowStepExecutionStorage> EnumerateAllWorkflowStepExecutionStorages();

        void RemoveWorkflowStepExecutionStorage(long workflowRunId, long stepRunId);

        IMappingExecutionStorage CreateNewMappingExecutionStorage(long runId, IMappingRunConfiguration runConfiguration);

        IMappingExecutionStorage GetMappingExecutionStorage(long runId);

        bool IsMappingExecutionStorageExists(long runId);

        IEnumerable<IMappingExecutionStorage> EnumerateAllMappingExecutionStorages();

        void RemoveMappingExecutionStorage(long runId);
    }
}
