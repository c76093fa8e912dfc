/*
 * Tries to obtain a source import storage for a connection, an object type and delta import
 * options.
 */
using System;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
    interface IImportOptimizer
    {
        IImportExecutionStorage TryGetSourceImportStorage(Guid connectionId, string objectType,
            DeltaImportOptions deltaOptions);
    }
}
