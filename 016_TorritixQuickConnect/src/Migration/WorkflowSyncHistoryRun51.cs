/*
 * Adds a read/write Workflow property, backed by a plain field, to WorkflowSyncHistoryRun.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Migration
{
    public class WorkflowSyncHistoryRun51 : WorkflowSyncHistoryRun
    {
        private Workflow workflow;

        public Workflow Workflow
        {
            get { return workflow; }
            set { workflow = value; }
        }
    }
}
