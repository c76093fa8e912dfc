namespace JalneBex.ExecutionStorage
{
    using System.Collections.Generic;
    using SyncHistory;

    /// <summary>
    /// Manager of the execution storages.
    /// </summary>
    public interface IExecutionStorageManager
    {
        /// <summary>
        /// Creates new execution storage for the workflow step with the specified identifier.
        /// If execution storage already exists it is recreated and informtaion stored previously
        /// is lost.
        /// </summary>
        /// <param name="workflowRunId">ID of the workflow run.</param>
        /// <param name="stepRunId">ID of the step run.</param>
        /// <param name="runConfiguration">Configuration of the execution session.</param>
        /// <returns>Workflow step execution storage.</returns>
        IWorkflowStepExecutionStorage CreateNewWorkflowStepExecutionStorage(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration);

        /// <summary>
        /// Gets the workflow step execution storage with the specified ID.
        /// </summary>
        /// <param name="workflowRunId">ID of the workflow run.</param>
        /// <param name="stepRunId">ID of the step run.</param>
        /// <returns>Execution storage.</returns>
        IWorkflowStepExecutionStorage GetWorkflowStepExecutionStorage(long workflowRunId, long stepRunId);

        /// <summary>
        /// Checks if the workflow step execution storage exists in the session.
        /// </summary>
        /// <param name="workflowRunId">ID of the workflow run.</param>
        /// <param name="stepRunId">ID of the step run.</param>
        bool IsWorkflowStepExecutionStorageExists(long workflowRunId, long stepRunId);

        /// <summary>
        /// Enumerates the workflow step execution storages used in the session.
        /// </summary>
        /// <returns>Execution storage.</returns>
        IEnumerable<IWorkflowStepExecutionStorage> EnumerateAllWorkflowStepExecutionStorages();

        /// <summary>
        /// Removes the step execution storage from the current session. After this applying the changes
        /// from the session cache to the execution data database will not affect the storage.
        /// </summary>
        void RemoveWorkflowStepExecutionStorage(long workflowRunId, long stepRunId);

        /// <summary>
        /// Creates new execution storage for the mapping session with the specified identifier.
        /// Attempt to call this method for the specified ID second time ends with
        /// QC_EXE_STORAGE_01 error.
        /// </summary>
        /// <param name="runId">ID of the workflow run.</param>
        /// <param name="runConfiguration">Configuration of the execution session.</param>
        /// <returns>Mapping session execution storage.</returns>
        IMappingExecutionStorage CreateNewMappingExecutionStorage(long runId, IMappingRunConfiguration runConfiguration);

        /// <summary>
        /// Gets the mapping execution storage with the specified ID.
        /// </summary>
        /// <param name="runId">ID of the mapping run.</param>
        /// <returns>Mapping session execution storage.</returns>
        IMappingExecutionStorage GetMappingExecutionStorage(long runId);

        /// <summary>
        /// Checks if the execution storage with the specified ID exists.
        /// </summary>
        /// <param name="runId">ID of the run to check.</param>
        /// <returns>True if execution storage with the specified ID exists.</returns>
        bool IsMappingExecutionStorageExists(long runId);

        /// <summary>
        /// Enumerates execution storages created in the current session.
        /// </summary>
        /// <returns>Execution storage.</returns>
        IEnumerable<IMappingExecutionStorage> EnumerateAllMappingExecutionStorages();

        /// <summary>
        /// Removes the mapping execution storage from the current session. After this applying the changes
        /// from the session cache to the execution data database will not affect the storage. 
        /// </summary>
        /// <param name="runId">ID of the run.</param>
        void RemoveMappingExecutionStorage(long runId);
    }
}
