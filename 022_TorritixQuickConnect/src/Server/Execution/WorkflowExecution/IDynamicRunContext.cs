/*
 * Stores and retrieves arbitrary objects by string id during a run.
 */
namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    interface IDynamicRunContext
    {
        void SetItem(string itemId, object item);

        object GetItem(string itemId);
    }
}
