/*
 * Exposes a mapping run's history record: run ID, kind flags, both connection IDs, linked pair IDs
 * and counters.
 */
using System;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public interface IMappingSyncHistoryRun : ISyncHistoryRun
    {
        long RunId { get; }
        bool IsUnmappingRun { get; }
        bool IsQuickRun { get; }
        bool IsScheduled { get; }
        Guid LinkedConnectionsPairId { get; }
        Guid LinkedObjectTypesPairId { get; }
        Guid Connection1Id { get; }
        Guid Connection2Id { get; }

        /// <summary>
        /// Per-connection lookups, keyed by a connection ID such as Connection1Id or Connection2Id.
        /// </summary>
        string ConnectionName(Guid connectionId);
        string ObjectType(Guid connectionId);

        QcCounterCollection Counters { get; }
    }
}
