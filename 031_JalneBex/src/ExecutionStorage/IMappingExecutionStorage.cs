/*
 * Declares the storage of one mapping run, identified by RunId, and a blank that pairs an entry
 * with string values indexed by mapping rule and condition IDs.
 */
using System;
using JalneBex.Common.Configuration;
using JalneBex.SyncHistory;
using JalneBex.ServiceModel;
using JalneBex.ConnectorModel;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Stores information about calculated mapping operations during mapping testmode session.
    /// </summary>
    public interface IMappingExecutionStorage
    {
        long RunId { get; }

        IMappingRunConfiguration RunConfiguration { get; }

        /// <summary>
        /// Import storage is looked up per connection ID.
        /// </summary>
        IImportExecutionStorage GetImportStorage(Guid connectionId);

        IMappingOperations MappingOperations { get; }
    }

    public interface IMappingDataBlank
    {
        SystemEntry Entry { get; }

        string this[Guid mappingRuleId, Guid mappingConditionId] { get; set; }
    }
}
