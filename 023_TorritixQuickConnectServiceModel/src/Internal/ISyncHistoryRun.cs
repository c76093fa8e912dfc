/*
 * Defines the run kinds and outcome statuses, plus the read-only fields shared by every run
 * record. The workflow and workflow-step run interfaces extend ISyncHistoryRun. RunType and Status
 * read as their first member when unset.
 */
using System;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public enum SyncHistoryRunType
   {
      WorkflowRun,
      WorkflowStepRun,
      MappingRun
   }

   public enum RunStatus
   {
      Success,
      PartialSuccess,
      Failed
   }

   public interface ISyncHistoryRun
   {
      string RunName { get; }
      Guid ServiceId { get; }
      string ServiceName { get; }
      SyncHistoryRunType RunType { get; }
      RunStatus Status { get; }
      DateTime StartTime { get; }
      DateTime EndTime { get; }
      bool IsFinished { get; }
      string ErrorMessage { get; }
   }
}
