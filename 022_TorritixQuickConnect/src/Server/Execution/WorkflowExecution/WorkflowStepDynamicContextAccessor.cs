/*
 * Keeps the current WorkflowStepStatus in a shared IDynamicRunContext under its own fixed key,
 * distinct from the workflow status key, so both can live in one context. The getter returns null
 * when the key is unset or holds another type.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    class WorkflowStepDynamicContextAccessor
    {
        private const string workflowStepStatusContextId = "{E42EE5F7-BDBF-44A6-BC9E-DD09FBB6F1F6}";

        private IDynamicRunContext dynamicRunContext;

        public WorkflowStepDynamicContextAccessor(IDynamicRunContext dynamicRunContext)
        {
            this.dynamicRunContext = dynamicRunContext;
        }

        public void SetWorkflowStepStatus(WorkflowStepStatus status)
        {
            this.dynamicRunContext.SetItem(workflowStepStatusContextId, status);
        }

        public WorkflowStepStatus GetWorkflowStepStatus()
        {
            return this.dynamicRunContext.GetItem(workflowStepStatusContextId) as WorkflowStepStatus;
        }
    }
}
