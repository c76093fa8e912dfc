/*
 * Replays an earlier workflow run in ApplyChanges mode. It holds the history run it was given and
 * builds an apply context for each step run recorded under RunId. Execution is refused as soon as
 * a recorded step turns out to have failed.
 */
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    #region Implementation

    internal class WorkflowRunContextForApply : WorkflowRunContextBase
    {
        private readonly IWorkflowSyncHistoryRun workflowRun;

        public WorkflowRunContextForApply(IWorkflowSyncHistoryRun workflowRun, Workflow workflow)
            : base(workflow)
        {
            this.workflowRun = workflowRun;
        }

        #endregion

        #region Overrides of WorkflowRunContextBase

        public override ExecutionMode Mode
        {
            get { return ExecutionMode.ApplyChanges; }
        }

        protected override IWorkflowSyncHistoryRun WorkflowSyncHistoryRun
        {
            get { return this.workflowRun; }
        }

        protected override IEnumerable<IWorkflowStepRunContext> GetStepRunContextsToExecute()
        {
            // Because this is an iterator, nothing here runs until the caller starts enumerating.
            // ToArray then reads all step runs at once, before any context is yielded.
            IEnumerable<IWorkflowStepSyncHistoryRun> stepRuns = SyncHistoryManager.GetWorkflowStepRuns(RunId).ToArray();
            foreach (IWorkflowStepSyncHistoryRun stepRun in stepRuns)
            {
                // The check is made step by step, so contexts for the steps before the failed one
                // have already been yielded when the exception is thrown.
                if (stepRun.Status == RunStatus.Failed)
                {
                    throw new System.InvalidOperationException(string.Format("Workflow step execution has failed with error: {0}. Data can't be applied!", stepRun.ErrorMessage));
                }
                yield return new WorkflowStepRunContextForApply(stepRun, this);
            }
        }

        #endregion

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
