using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines storage for mapping run to store all mapped data and mapping operations
    /// </summary>
    public interface IMappingExecutionStorage
    {
        /// <summary>
        /// Mapping run Id
        /// </summary>
        long RunId { get; }

        /// <summary>
        /// Mapping run configuration
        /// This configuration defines all linked connections and linked object types to map with rules inside them
        /// </summary>
        IMappingRunConfiguration RunConfiguration { get; }

        /// <summary>
        /// Gets execution storage for specific connection
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        IImportExecutionStorage GetImportStorage(Guid connectionId);

        /// <summary>
        /// Object for all mapping opertations
        /// </summary>
        IMappingOperations MappingOperations { get; }
    }
}
