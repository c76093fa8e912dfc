/*
 * Workflow-level run record that adds the run id, the workflow's Guid, and two flags.
 */
using System;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public interface IWorkflowSyncHistoryRun : ISyncHistoryRun
   {
      long RunId { get; }
      bool IsScheduled { get; }
      bool IsQuickRun { get; }
      Guid WorkflowId { get; }
   }
}
