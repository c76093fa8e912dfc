using System;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// A job that reports its status (counters) while it runs.
    /// </summary>
    interface IJobExecutionProgress : IExecutionBase, IExecutionProgress<JobExecutionProgressEventArgs>
    {
    }

    /// <summary>
    /// Carries one operation result that a job produced.
    /// </summary>
    internal class OperationEventArgs<TOperationResult> : EventArgs
    {
        private readonly TOperationResult operationResult;

        public OperationEventArgs(TOperationResult operationResult)
        {
            this.operationResult = operationResult;
        }

        public TOperationResult OperationResult
        {
            get { return this.operationResult; }
        }
    }

    internal class MappingOperationEventArgs : OperationEventArgs<MappingOperationResult>
    {
        public MappingOperationEventArgs(MappingOperationResult operationResult)
            : base(operationResult)
        {
        }
    }

    /// <summary>
    /// A job that applies mapping operations and raises one event per applied operation.
    /// </summary>
    interface IMappingOperationsSource : IOperationsSource<MappingOperationResult, MappingOperationEventArgs>
    {
    }
}

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    /// <summary>
    /// A mapping run as its controller sees it: its identity, progress and applied operations.
    /// </summary>
    interface IMappingExecutionProgress : IExecutionBase, IExecutionProgress<MappingExecutionProgressEventArgs>
    {
        event EventHandler<MappingMappingOperationEventArgs> NewMappingOperation;

        long RunId { get; }

        Guid LinkedConnectionsPairId { get; }

        Guid LinkedObjectTypesPairId { get; }
    }
}

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Carries one applied operation's result and the source of its details.
    /// </summary>
    internal class OperationResultEventArgs : OperationEventArgs<IOperationResult>
    {
        public OperationResultEventArgs(IOperationResult operationResult, Torritix.QuickConnect.Server.OperationAppliers.IOperationDetailsProvider operationDetailsProvider)
            : base(operationResult)
        {
            this.OperationDetailsProvider = operationDetailsProvider;
        }

        public Torritix.QuickConnect.Server.OperationAppliers.IOperationDetailsProvider OperationDetailsProvider { get; private set; }
    }
}
