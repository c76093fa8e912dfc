using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Calculates the mapping data of both connections of a type pair side by side, each with the
    /// pair's mapping rules.
    /// </summary>
    class PrepareMappingDataJob : ParallelExecutor<PrepareMappingDataForOneSideJob>
    {
        public PrepareMappingDataJob(IMappingOperations mappingOperations, LinkedObjectTypesPair linkedTypesPair,
            IDictionary<Guid, ConnectionContext> connectionContexts)
            : base(connectionContexts.Values
                                     .Select(context => new PrepareMappingDataForOneSideJob(mappingOperations, context, linkedTypesPair.MappingRules))
                                     .ToArray())
        {
        }
    }
}
