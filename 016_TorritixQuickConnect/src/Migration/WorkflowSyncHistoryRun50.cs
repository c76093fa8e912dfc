/*
 * Extends WorkflowSyncHistoryRun with a settable Workflow reference kept in a private field.
 */
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;


namespace Torritix.QuickConnect.Migration
{   
    public class WorkflowSyncHistoryRun50 : WorkflowSyncHistoryRun
    {
        Workflow workflow;
        public Workflow Workflow
        {
            get { return workflow; }
            set { workflow = value; }
        }
    }
}
