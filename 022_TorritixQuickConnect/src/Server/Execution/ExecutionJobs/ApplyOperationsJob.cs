using System;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.OperationAppliers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Applies the operations calculated for a workflow step, one by one, with the applier of the
    /// step's sync settings. Every result is raised as a new operation, and the counts of
    /// successful and failed operations as progress; a failed operation does not stop the others.
    /// </summary>
    internal class ApplyOperationsJob : ExecutionBaseImpl, IJobExecutionProgress, IOperationsSource<IOperationResult, OperationResultEventArgs>
    {
        private readonly IWorkflowStepRunContext stepRunContext;
        private readonly ApplyOperationsJobStatus status = new ApplyOperationsJobStatus();
        private readonly JobExecutionProgressHelper executionProgressHelper = new JobExecutionProgressHelper();

        public ApplyOperationsJob(IWorkflowStepRunContext stepRunContext)
        {
            this.stepRunContext = stepRunContext;
        }

        public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

        public event EventHandler<OperationResultEventArgs> NewOperation;

        public override void Execute()
        {
            try
            {
                IWorkflowStepExecutionStorage storage = this.stepRunContext.ExecutionStorage;
                WorkflowStep step = storage.RunConfiguration.StepConfig;
                var details = new WorkflowStepOperationDetails(storage.WorkflowStepOperations);
                OperationApplier applier = CreateApplier(step, details);

                using (var extensionProcessor = new QcExtensionCommandProcessor())
                {
                    foreach (IOperation operation in new InternalAsyncIterator<IOperation>(storage.WorkflowStepOperations.GetOperations()))
                    {
                        if (shouldStop)
                        {
                            break;
                        }
                        IOperationResult result = applier.ApplyOperation(operation, extensionProcessor);
                        if (result.IsFailed)
                        {
                            this.status.FailedOperations++;
                        }
                        else
                        {
                            this.status.SuccessOperations++;
                        }
                        OnNewOperation(result, details);
                        OnExecutionProgress(false);
                    }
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

        private OperationApplier CreateApplier(WorkflowStep step, IOperationDetailsProvider details)
        {
            ConnectionContext sourceContext = StepConnectionContexts.CreateSource(this.stepRunContext, null);
            ConnectionContext targetContext = StepConnectionContexts.CreateTarget(this.stepRunContext, null);
            IMappingSubStorage mappingSubStorage = this.stepRunContext.MappingStorage.GetSubStorage(step.LinkedObjectTypesPairId);
            IConnectorSubSpace targetConnectorSubSpace = this.stepRunContext.TargetConnectorSpace.GetSubSpace(step.TargetObjectType);
            Guid serviceId = this.stepRunContext.ServiceId;
            string serviceName = this.stepRunContext.ServiceName;

            switch (step.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return new ProvisionOperationApplier(serviceId, serviceName, sourceContext, targetContext, mappingSubStorage, targetConnectorSubSpace, details);
                case SyncSettingsType.Update:
                    return new UpdateOperationApplier(serviceId, serviceName, sourceContext, targetContext, mappingSubStorage, targetConnectorSubSpace, details);
                case SyncSettingsType.Deprovision:
                    return new DeprovisionOperationApplier(serviceId, serviceName, sourceContext, targetContext, mappingSubStorage, targetConnectorSubSpace, details);
                default:
                    throw new InvalidOperationException("Unknown sync settings type");
            }
        }

        private void OnNewOperation(IOperationResult result, IOperationDetailsProvider details)
        {
            EventHandler<OperationResultEventArgs> handler = NewOperation;
            if (handler != null)
            {
                handler(this, new OperationResultEventArgs(result, details));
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
