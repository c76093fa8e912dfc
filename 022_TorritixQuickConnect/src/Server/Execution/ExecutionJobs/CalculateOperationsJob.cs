using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Calculates the operations of a workflow step from the operation blanks of its execution
    /// storage with the calculator of the step's sync settings, and saves those that have work to
    /// do. Operations whose calculation fails are counted as creation errors.
    /// </summary>
    internal class CalculateOperationsJob : ExecutionBaseImpl, IJobExecutionProgress
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IWorkflowStepRunContext stepRunContext;
        private readonly IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages;
        private readonly CalculateOperationsJobStatus status = new CalculateOperationsJobStatus();
        private readonly JobExecutionProgressHelper executionProgressHelper = new JobExecutionProgressHelper();

        public CalculateOperationsJob(IWorkflowStepRunContext stepRunContext, IList<IWorkflowStepExecutionStorage> previouslyExecutedStepsStorages)
        {
            this.stepRunContext = stepRunContext;
            this.previouslyExecutedStepsStorages = previouslyExecutedStepsStorages;
        }

        public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

        public override void Execute()
        {
            try
            {
                IWorkflowStepExecutionStorage storage = this.stepRunContext.ExecutionStorage;
                WorkflowStep step = storage.RunConfiguration.StepConfig;
                ConnectionContext sourceContext = StepConnectionContexts.CreateSource(this.stepRunContext, this.previouslyExecutedStepsStorages);
                ConnectionContext targetContext = StepConnectionContexts.CreateTarget(this.stepRunContext, this.previouslyExecutedStepsStorages);
                var calculatorHelper = new WorkflowStepOperationCalculatorHelper(this.stepRunContext, this.previouslyExecutedStepsStorages);
                var detailsKeeper = new WorkflowStepOperationDetails(storage.WorkflowStepOperations);

                using (var extensionProcessor = new QcExtensionCommandProcessor())
                {
                    OperationCalculator calculator = CreateCalculator(step, sourceContext, targetContext, extensionProcessor, calculatorHelper, detailsKeeper);
                    storage.WorkflowStepOperations.SaveOperations(CalculateOperations(storage.WorkflowStepOperations.GetOperationBlanks(), calculator, calculatorHelper));
                }

                if (!shouldStop)
                {
                    this.status.Complete = true;
                }
            }
            finally
            {
                OnExecutionProgress(true);
            }
        }

        internal static OperationCalculator CreateCalculator(WorkflowStep step, ConnectionContext sourceContext, ConnectionContext targetContext,
            QcExtensionCommandProcessor extensionProcessor, IOperationCalculatorHelper calculatorHelper, IOperationDetailsKeeper detailsKeeper)
        {
            SyncSettings syncSettings = step.StepSyncSettings;
            switch (syncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return new ProvisionOperationCalculator(syncSettings.AsProvisionSyncSettings, sourceContext, targetContext,
                        step.SourceObjectType, step.TargetObjectType, extensionProcessor, calculatorHelper, detailsKeeper);
                case SyncSettingsType.Update:
                    return new UpdateOperationCalculator(syncSettings.AsUpdateSyncSettings, sourceContext, targetContext,
                        step.SourceObjectType, step.TargetObjectType, extensionProcessor, calculatorHelper, detailsKeeper);
                case SyncSettingsType.Deprovision:
                    return new DeprovisionOperationCalculator(syncSettings.AsDeprovisionSyncSettings, sourceContext, targetContext,
                        step.SourceObjectType, step.TargetObjectType, extensionProcessor, calculatorHelper, detailsKeeper);
                default:
                    throw new InvalidOperationException("Unknown sync settings type");
            }
        }

        /// <summary>
        /// Iterator: the blanks are calculated while the storage saves the result, so a stop ends
        /// the sequence and only the operations calculated so far are saved. Each direction the
        /// calculator does not report drops its request.
        /// </summary>
        private IEnumerable<IOperation> CalculateOperations(IEnumerable<TestModeOperation> blanks, OperationCalculator calculator, WorkflowStepOperationCalculatorHelper calculatorHelper)
        {
            foreach (TestModeOperation operation in new InternalAsyncIterator<TestModeOperation>(blanks))
            {
                if (shouldStop)
                {
                    break;
                }

                operation.OperationId = calculatorHelper.GetNextOperationId();
                RejectionReason reason;
                string calculationError;
                OperationDirection direction;
                if (calculator.CalculateOperation(operation, out reason, out calculationError, out direction))
                {
                    if ((direction & OperationDirection.FromSourceToTarget) == 0)
                    {
                        operation.OperationRequest = null;
                    }
                    if ((direction & OperationDirection.FromTargetToSource) == 0)
                    {
                        operation.BackSyncRequest = null;
                    }
                    this.status.Operations++;
                    OnExecutionProgress(false);
                    yield return operation;
                }
                else if (reason == RejectionReason.CalculationError)
                {
                    log.Debug("Operation calculation failed: {0}", calculationError);
                    this.status.CreationErrors++;
                    OnExecutionProgress(false);
                }
            }
        }

        private void OnExecutionProgress(bool forceSend)
        {
            EventHandler<JobExecutionProgressEventArgs> handler = ExecutionProgress;
            if (handler != null)
            {
                this.executionProgressHelper.SendExecutionProgress(handler, this, this.status, forceSend);
            }
        }
    }
}
