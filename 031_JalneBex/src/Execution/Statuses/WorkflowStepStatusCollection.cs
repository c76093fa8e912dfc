/*
 * Keyed collection of workflow step statuses; the selector handed to the base keys each status by
 * its StepId.
 */
using System;

namespace JalneBex.Execution.Statuses
{
    public class WorkflowStepStatusCollection : JalneBex.Common.Collections.SimpleKeyedCollection<Guid, WorkflowStepStatus>
    {
        public WorkflowStepStatusCollection()
            : base(status => status.StepId)
        {
        }

    }
}
