using System;
using System.Collections.Generic;
using System.Linq;

using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.ExecutionJobs;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    /// <summary>
    /// Runs the selected steps of one workflow run one after another, each through the jobs of its
    /// execution plan, and turns their progress and operations into events that carry the run's
    /// identity, the step statuses and the step's run configuration. Storages imported by earlier
    /// steps are handed on to the later ones.
    /// </summary>
    internal class WorkflowExecutor : ExecutionBaseImpl
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IWorkflowRunContext runContext;
        private readonly List<WorkflowStepStatus> stepStatuses = new List<WorkflowStepStatus>();
        private readonly object stepLock = new object();

        private IWorkflowStepRunContext currentStep;
        private IWorkflowStepRunConfiguration currentStepRunConfiguration;
        private QcCounterCollection currentStepCounters;
        private IExecutionBase currentJob;

        public WorkflowExecutor(IWorkflowRunContext runContext)
        {
            this.runContext = runContext;
        }

        public event EventHandler<WorkflowExecutionProgressEventArgs> ExecutionProgress;

        public event EventHandler<WorkflowOperationEventArgs> NewOperation;

        public event EventHandler<WorkflowMappingOperationEventArgs> NewMappingOperation;

        public Workflow WorkflowConfig
        {
            get { return this.runContext.WorkflowConfig; }
        }

        public long RunId
        {
            get { return this.runContext.RunId; }
        }

        public override void Execute()
        {
            try
            {
                OnWorkflowProgress(ExecutionStage.Started, null, null);

                var importOptimizer = new ImportOptimizer();
                var previouslyExecutedStepsStorages = new List<IWorkflowStepExecutionStorage>();
                foreach (IWorkflowStepRunContext stepRunContext in this.runContext.StepRunContextsToExecute)
                {
                    if (shouldStop)
                    {
                        break;
                    }
                    ExecuteStep(new LazyWorkflowStepRunContext(stepRunContext), importOptimizer, previouslyExecutedStepsStorages);
                }

                if (shouldStop)
                {
                    OnWorkflowProgress(ExecutionStage.Stopped, null, ErrorStrings.RunProfileStopped);
                }
                else
                {
                    OnWorkflowProgress(ExecutionStage.Finished, null, null);
                }
            }
            catch (Exception ex)
            {
                // A failure of any step ends the whole run as StoppedWithError instead of an
                // exception to the caller.
                log.DebugException("Workflow execution failed!", ex);
                OnWorkflowProgress(ExecutionStage.Failed, null,
                                   string.Format(ErrorStrings.RunProfileStoppedByError, Utils.BuildExceptionMessage(ex)));
            }
            finally
            {
                var contextBase = this.runContext as WorkflowRunContextBase;
                if (contextBase != null && contextBase.ConnectedConnectorsCache != null)
                {
                    contextBase.ConnectedConnectorsCache.Dispose();
                }
            }
        }

        /// <summary>
        /// Stop is passed on to the job now running.
        /// </summary>
        public override void Stop()
        {
            IExecutionBase job;
            lock (this.stepLock)
            {
                base.Stop();
                job = this.currentJob;
            }
            if (job != null)
            {
                job.Stop();
            }
        }

        private void ExecuteStep(IWorkflowStepRunContext step, IImportOptimizer importOptimizer, List<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
        {
            this.currentStep = step;
            this.currentStepCounters = step.InitialCounters;
            this.currentStepRunConfiguration = null;
            try
            {
                this.currentStepRunConfiguration = step.ExecutionStorage.RunConfiguration;
                OnStepProgress(ExecutionStage.Started, null);

                IExecutionPlanBuilder planBuilder = ExecutionPlanBuilderFactory.CreateWorkflowStepExecutionPlanBuilder(
                    this.runContext, step, importOptimizer, previouslyExecutedStepsStorages, this.runContext.IsQuickRun);
                foreach (IExecutionBase job in planBuilder.BuildExecutionPlan())
                {
                    lock (this.stepLock)
                    {
                        if (shouldStop)
                        {
                            break;
                        }
                        this.currentJob = job;
                    }
                    ExecuteJob(job);
                }

                OnStepProgress(shouldStop ? ExecutionStage.Stopped : ExecutionStage.Finished, null);
                previouslyExecutedStepsStorages.Add(step.ExecutionStorage);
            }
            catch (Exception ex)
            {
                OnStepProgress(ExecutionStage.Failed, Utils.BuildExceptionMessage(ex));
                throw;
            }
            finally
            {
                lock (this.stepLock)
                {
                    this.currentJob = null;
                }
            }
        }

        private void ExecuteJob(IExecutionBase job)
        {
            var progress = job as IJobExecutionProgress;
            var operationsSource = job as IOperationsSource<IOperationResult, OperationResultEventArgs>;
            var mappingOperationsSource = job as IMappingOperationsSource;
            if (progress != null) progress.ExecutionProgress += Job_ExecutionProgress;
            if (operationsSource != null) operationsSource.NewOperation += Job_NewOperation;
            if (mappingOperationsSource != null) mappingOperationsSource.NewOperation += Job_NewMappingOperation;
            try
            {
                log.Debug("Execute: {0}", job.ToString());
                job.Execute();
            }
            finally
            {
                if (progress != null) progress.ExecutionProgress -= Job_ExecutionProgress;
                if (operationsSource != null) operationsSource.NewOperation -= Job_NewOperation;
                if (mappingOperationsSource != null) mappingOperationsSource.NewOperation -= Job_NewMappingOperation;
                log.Debug("Execution finished: {0}", job.ToString());
            }
        }

        private void Job_ExecutionProgress(object sender, JobExecutionProgressEventArgs eventArgs)
        {
            lock (this)
            {
                this.currentStepCounters = QcCounterCollectionUtils.MergeWithCounters(this.currentStepCounters, eventArgs.Status.Counters);
            }
            OnStepProgress(ExecutionStage.InProgress, null);
        }

        private void Job_NewOperation(object sender, OperationResultEventArgs eventArgs)
        {
            EventHandler<WorkflowOperationEventArgs> handler = NewOperation;
            if (handler != null)
            {
                handler(this, new WorkflowOperationEventArgs(RunId, this.currentStep.StepRunId, this.currentStepRunConfiguration,
                                                             eventArgs.OperationResult, eventArgs.OperationDetailsProvider));
            }
        }

        private void Job_NewMappingOperation(object sender, MappingOperationEventArgs eventArgs)
        {
            EventHandler<WorkflowMappingOperationEventArgs> handler = NewMappingOperation;
            if (handler != null)
            {
                handler(this, new WorkflowMappingOperationEventArgs(RunId, this.currentStep.StepRunId, this.currentStepRunConfiguration,
                                                                    eventArgs.OperationResult));
            }
        }

        /// <summary>
        /// Replaces the status of the current step in the list of step statuses and reports the
        /// workflow as executing that step.
        /// </summary>
        private void OnStepProgress(ExecutionStage stage, string errorMessage)
        {
            IWorkflowStepRunContext step = this.currentStep;
            WorkflowStep stepConfig = step.StepConfig;
            DateTime now = DateTime.Now;
            var stepStatus = new WorkflowStepStatus(
                step.StepRunId,
                stepConfig.Id,
                stepConfig.Name,
                stepConfig.StepSyncSettings.Type,
                stepConfig.SourceConnectionId,
                step.SourceConnectionName,
                stepConfig.TargetConnectionId,
                step.TargetConnectionName,
                stage,
                this.currentStepCounters,
                errorMessage,
                step.StartTime,
                ExecutionUtils.IsRunFinished(stage, step.Mode) ? now : DateTime.MinValue);

            lock (this.stepStatuses)
            {
                int index = this.stepStatuses.FindIndex(s => s.StepRunId == stepStatus.StepRunId);
                if (index < 0)
                {
                    this.stepStatuses.Add(stepStatus);
                }
                else
                {
                    this.stepStatuses[index] = stepStatus;
                }
            }
            OnWorkflowProgress(ExecutionStage.InProgress, stepStatus, null);
        }

        private void OnWorkflowProgress(ExecutionStage stage, WorkflowStepStatus currentStepStatus, string errorMessage)
        {
            EventHandler<WorkflowExecutionProgressEventArgs> handler = ExecutionProgress;
            if (handler == null)
            {
                return;
            }

            DateTime now = DateTime.Now;
            WorkflowStepStatus[] statuses;
            lock (this.stepStatuses)
            {
                statuses = this.stepStatuses.ToArray();
            }
            var status = new WorkflowStatus(
                this.runContext.RunId,
                this.runContext.WorkflowConfig.Id,
                this.runContext.WorkflowConfig.Name,
                this.runContext.Mode,
                stage,
                currentStepStatus,
                statuses,
                errorMessage,
                this.runContext.ServiceId,
                this.runContext.ServiceName,
                this.runContext.IsScheduled,
                this.runContext.StartTime,
                ExecutionUtils.IsRunFinished(stage, this.runContext.Mode) ? now : DateTime.MinValue);

            handler(this, new WorkflowExecutionProgressEventArgs(now, status, this.runContext.WorkflowConfig,
                                                                 currentStepStatus != null ? this.currentStepRunConfiguration : null));
        }
    }
}
