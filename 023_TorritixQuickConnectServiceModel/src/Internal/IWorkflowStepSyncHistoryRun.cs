/*
 * Adds to the shared run fields the two ids linking a step to its workflow run, plus the step
 * configuration, connection names and counters.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public interface IWorkflowStepSyncHistoryRun : ISyncHistoryRun
   {
      long WorkflowRunId { get; }
      long StepRunId { get; }
      string WorkflowName { get; }
      WorkflowStep StepConfig { get; }
      string SourceConnectionName { get; }
      string TargetConnectionName { get; }
      QcCounterCollection Counters { get; }
   }
}
