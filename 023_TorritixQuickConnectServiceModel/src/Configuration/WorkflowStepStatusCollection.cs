using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Keyed by StepId, so each step holds at most one status in the collection.
    /// </summary>
    public class WorkflowStepStatusCollection : ConfigurationObjectsKeyedCollection<Guid, WorkflowStepStatus>
    {
        public WorkflowStepStatusCollection()
            : base(status => status.StepId)
        {
        }

    }
}
