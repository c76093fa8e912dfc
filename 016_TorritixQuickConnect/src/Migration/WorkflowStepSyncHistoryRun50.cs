/*
 * Extends WorkflowStepSyncHistoryRun with a settable WorkflowStepRunConfigurationImpl50, stored in
 * a private field and returned unchanged, with no other logic.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    public class WorkflowStepSyncHistoryRun50 : WorkflowStepSyncHistoryRun
    {
        WorkflowStepRunConfigurationImpl50 workflowStepRunConfiguration;

        public WorkflowStepRunConfigurationImpl50 WorkflowStepRunConfiguration
        {
            get { return workflowStepRunConfiguration; }
            set { workflowStepRunConfiguration = value; }
        }
    }
}
