/*
 * Defines read-only views of stored sync runs: a shared base with name, service, type, status,
 * times and error message, extended for workflow runs and for workflow step runs with their ids,
 * step config, connection names and counters.
 */
using System;
using JalneBex.Counters;

namespace JalneBex.SyncHistory
{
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

    public interface IWorkflowSyncHistoryRun : ISyncHistoryRun
    {
        long RunId { get; }
        bool IsScheduled { get; }
        Guid WorkflowId { get; }
    }

    public interface IWorkflowStepSyncHistoryRun : ISyncHistoryRun
    {
        long WorkflowRunId { get; }
        long StepRunId { get; }
        string WorkflowName { get; }
        Common.Configuration.WorkflowStep StepConfig { get; }

        string SourceConnectionName { get; }
        string TargetConnectionName { get; }
        
        QcCounterCollection Counters { get; }
    }

    /// <summary>
    /// There is no in-progress value here, so IsFinished is what marks a run still open.
    /// </summary>
    public enum RunStatus
    {
        Success,
        PartialSuccess,
        Failed
    }

    public enum SyncHistoryRunType
    {
        WorkflowRun,
        WorkflowStepRun,
        MappingRun
    }
}
