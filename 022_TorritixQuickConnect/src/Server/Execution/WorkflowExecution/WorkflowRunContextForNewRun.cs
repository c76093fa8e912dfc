/*
 * Drives a new workflow run. The execution mode comes from the caller, the history run record is
 * created on first need, and step contexts are built only for steps that pass the filter. The
 * cache properties are set after construction. ConnectionsCache must be assigned before steps are
 * enumerated, because each step's source and target connections are looked up there.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    internal class WorkflowRunContextForNewRun : WorkflowRunContextBase
    {
        private readonly ExecutionMode mode;
        private readonly bool isScheduled;
        private readonly bool isQuickRun;

        private readonly Func<WorkflowStep, bool> stepFilter;
        internal ConnectionsCache ConnectionsCache { get; set; }
        internal ConnectorConfigsCache ConnectorConfigsCache { get; set; }
        internal ConnectionPairsCache ConnectionPairsCache { get; set; }
        internal UsedAttributesCache UsedAttributesCache { get; set; }
        
        private IWorkflowSyncHistoryRun workflowRun;

        public WorkflowRunContextForNewRun(Workflow workflow, Func<WorkflowStep, bool> stepFilter, ExecutionMode mode, bool isScheduled, bool isQuickRun)
            : base(workflow)
        {
            this.stepFilter = stepFilter;
            this.mode = mode;
            this.isScheduled = isScheduled;
            this.isQuickRun = isQuickRun;
        }

        #region Overrides of WorkflowRunContextBase

        public override ExecutionMode Mode
        {
            get { return this.mode; }
        }

        protected override IWorkflowSyncHistoryRun WorkflowSyncHistoryRun
        {
            get
            {
                // Double-checked locking on this instance: the unlocked check skips the lock once
                // the record exists, and the inner check ensures that concurrent first reads
                // create only one run record.
                if (this.workflowRun == null)
                {
                    lock (this)
                    {
                        if (this.workflowRun == null)
                        {
                            this.workflowRun = SyncHistoryManager.CreateWorkflowRun(base.WorkflowConfig, this.isScheduled, this.isQuickRun);
                        }
                    }
                }
                return this.workflowRun;
            }
        }

        protected override IEnumerable<IWorkflowStepRunContext> GetStepRunContextsToExecute()
        {
            foreach (WorkflowStep step in WorkflowConfig.Steps)
            {
                // Enumeration is lazy, so a history record is created for a step only when the
                // caller advances to it. If the caller stops early, later steps get no records.
                if (this.stepFilter(step))
                {
                    // An id missing from ConnectionsCache throws InvalidOperationException before
                    // any step run record is created for this step.
                    Connection sourceConnection = this.ConnectionsCache.GetConnection(step.SourceConnectionId);
                    Connection targetConnection = this.ConnectionsCache.GetConnection(step.TargetConnectionId);
                    IWorkflowStepSyncHistoryRun stepRun =
                        SyncHistoryManager.CreateWorkflowStepRun(RunId, step, sourceConnection, targetConnection);
                    yield return new WorkflowStepRunContextForNewRun(stepRun, this);
                }
            }
        }
        #endregion

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
