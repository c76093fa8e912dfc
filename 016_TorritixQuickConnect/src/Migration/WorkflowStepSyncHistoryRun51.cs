/*
 * Adds a read/write WorkflowStepRunConfiguration property, backed by a plain field, to
 * WorkflowStepSyncHistoryRun.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Migration
{
    public class WorkflowStepSyncHistoryRun51 : WorkflowStepSyncHistoryRun
    {
        private WorkflowStepRunConfigurationImpl workflowStepRunConfiguration;

        public WorkflowStepRunConfigurationImpl WorkflowStepRunConfiguration
        {
            get { return workflowStepRunConfiguration; }
            set { workflowStepRunConfiguration = value; }
        }
    }
}
