using JalneBex.Common.Configuration;
using JalneBex.SyncHistory;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Stores information about objects imported from connections and calculated operations
    /// for workflow step execution session.
    /// </summary>
    public interface IWorkflowStepExecutionStorage
    {
        /// <summary>
        /// WorkflowRunId and StepRunId together name this storage in IExecutionStorageManager.
        /// </summary>
        long WorkflowRunId { get; }

        long StepRunId { get; }

        IWorkflowStepRunConfiguration RunConfiguration { get; }
        
        /// <summary>
        /// Import storages for the two sides of the step.
        /// </summary>
        IImportExecutionStorage SourceImportStorage { get; }

        IImportExecutionStorage TargetImportStorage { get; }
        
        /// <summary>
        /// Operations for this step, and mapping operations for the same session.
        /// </summary>
        IWorkflowStepOperations WorkflowStepOperations { get; }
        IMappingOperations MappingOperations { get; }
        
        /// <summary>
        /// Makes the dictionary that both calculator methods take.
        /// </summary>
        ReferencesDictionary CreateReferencesDictionary();

        /// <summary>
        /// Makes a calculator that turns references into values for SaveReferenceOperationValues.
        /// </summary>
        IReferenceOperationValuesCalculator CreateReferencesCalculator();
    }
}
