/*
 * Stores and reads the workflow's WorkflowStatus under one fixed key in a shared
 * IDynamicRunContext, so every accessor over the same context sees the same value.
 * GetWorkflowStatus returns null when nothing was stored or the stored item is not a
 * WorkflowStatus.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    class WorkflowDynamicContextAccessor
    {
        private const string workflowStatusContextId = "{79674B01-9E60-49E6-A874-E6651FD011C4}";

        private IDynamicRunContext dynamicRunContext;

        public WorkflowDynamicContextAccessor(IDynamicRunContext dynamicRunContext)
        {
            this.dynamicRunContext = dynamicRunContext;
        }

        public void SetWorkflowStatus(WorkflowStatus status)
        {
            this.dynamicRunContext.SetItem(workflowStatusContextId, status);
        }

        public WorkflowStatus GetWorkflowStatus()
        {
            return this.dynamicRunContext.GetItem(workflowStatusContextId) as WorkflowStatus;
        }
    }
}
