using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    /// <summary>
    /// Both operations identify a workflow by name, not by a run id.
    /// </summary>
    [ServiceContract(Namespace = "Torritix.QuickConnect.ServiceModelPublic.IQCWorkflowServiceContract", SessionMode = SessionMode.Required)]
    public interface IQCWorkflowServiceContract
    {
        /// <summary>
        /// Starts the workflow run by given name and return workflow run id.
        /// </summary>
        /// <param name="workflowName">The workflow name.</param>
        /// <returns> 
        /// Workflow run ID which is later used to query synchronization history service
        /// Value 0 means that no workflow run was started (currently) 
        /// </returns>
        [OperationContract]
        long StartWorkflowRun(string workflowName);

        /// <summary>
        /// Gets the workflow status.
        /// </summary>
        /// <param name="workflowName">The workflow name.</param>
        /// <returns>Returns status of the workflow execution.</returns>
        [OperationContract]
        string GetWorkflowStatus(string workflowName);
    }
}
