/*
 * Publishes new operations through an event whose arguments must be OperationEventArgs of the same
 * operation type.
 */
using System;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    interface IOperationsSource<TOperation, TOperationEventArgs> where TOperationEventArgs : OperationEventArgs<TOperation>
    {
        event EventHandler<TOperationEventArgs> NewOperation;
    }
}
