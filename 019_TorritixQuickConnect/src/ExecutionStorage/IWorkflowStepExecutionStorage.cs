using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines storage for workflow step run to store all data
    /// </summary>
    public interface IWorkflowStepExecutionStorage
    {
        /// <summary>
        /// Workflow run id
        /// </summary>
        long WorkflowRunId { get; }

        /// <summary>
        /// Workflow runs id
        /// </summary>
        long StepRunId { get; }

        /// <summary>
        /// Step run configuration
        /// </summary>
        IWorkflowStepRunConfiguration RunConfiguration { get; }

        /// <summary>
        /// Soure connection import storage
        /// </summary>
        IImportExecutionStorage SourceImportStorage { get; }

        /// <summary>
        /// Target connection import storage
        /// </summary>
        IImportExecutionStorage TargetImportStorage { get; }

        /// <summary>
        /// Operations storage to save all step generated operations
        /// </summary>
        IWorkflowStepOperations WorkflowStepOperations { get; }

        /// <summary>
        /// Stores mapping for source and target objects based on previosly calculated mapping operations
        /// </summary>
        IMappingOperations MappingOperations { get; }

        /// <summary>
        /// Creates instance of mapping dictionary. Made to isolate dependencies from mapping dictionary
        /// </summary>
        /// <returns></returns>
        MappingDictionary CreateMappingDictionary();

        /// <summary>
        /// Creates instance of reference attribute operation calculator. Made to isolate dependencies from reference calculator
        /// </summary>
        /// <returns></returns>
        IReferenceOperationValuesCalculator CreateReferencesCalculator();
    }
}
