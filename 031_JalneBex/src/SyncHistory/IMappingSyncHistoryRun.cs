/*
 * Describes one mapping or unmapping run in sync history: its ids, the two connections of the
 * linked pair, and its counters.
 */
using System;
using JalneBex.Counters;

namespace JalneBex.SyncHistory
{
    public interface IMappingSyncHistoryRun : ISyncHistoryRun
    {
        long RunId { get; }

        bool IsUnmappingRun { get; }

        bool IsScheduled { get; }

        Guid LinkedConnectionsPairId { get; }

        Guid LinkedObjectTypesPairId { get; }

        Guid Connection1Id { get; }

        Guid Connection2Id { get; }

        /// <summary>
        /// Takes a connection id such as Connection1Id or Connection2Id.
        /// </summary>
        string ConnectionName(Guid connectionId);

        string ObjectType(Guid connectionId);

        QcCounterCollection Counters { get; }
    }
}
