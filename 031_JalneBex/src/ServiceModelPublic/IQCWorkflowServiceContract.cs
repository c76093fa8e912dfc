/*
 * Declares a session-based WCF contract that starts a workflow by name, returning a long run id,
 * and reads its status as text.
 */
using System.ServiceModel;

namespace JalneBex.ServiceModelPublic
{
    [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCWorkflowServiceContract",
                     SessionMode = SessionMode.Required)]
    public interface IQCWorkflowServiceContract
    {
        [OperationContract]
        long StartWorkflowRun(string workflowName);

        [OperationContract]
        string GetWorkflowStatus(string workflowName);
    }
}
