/*
 * Read-only context for one mapping run: its id, timing, mode and service, the linked connection
 * pair and object-type pair, and per-connection access to names, object types, connectors and
 * connector spaces. The execution storage, the run's mapping sub-storage and the shared
 * sub-storages are also reached through it.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    interface IMappingRunContext
    {
        long RunId { get; }
        DateTime StartTime { get; }
        ExecutionMode Mode { get; }
        bool IsScheduled { get; }

        Guid ServiceId { get; }
        string ServiceName { get; }

        bool IsUnmappingRun { get; }
        bool IsQuickRun { get; }
        Guid LinkedConnectionsPairId { get; }
        Guid LinkedObjectTypesPairId { get; }

        Guid Connection1Id { get; }
        Guid Connection2Id { get; }
        /// <summary>
        /// Keyed by connection id, such as Connection1Id or Connection2Id.
        /// </summary>
        string ConnectionName(Guid connectionId);
        string ObjectType(Guid connectionId);
        QcCounterCollection InitialCounters { get; }

        IEnumerable<IQcConnectorConnection> ConnectedConnectors { get; }

        IMappingExecutionStorage ExecutionStorage { get; }

        IQcConnectorConnection Connector(Guid connectionId);
        IConnectorSpace ConnectorSpace(Guid connectionId);

        IMappingSubStorage MappingSubStorage { get; }
        ISharedMappingSubStorage[] SharedMappingSubStorages { get; }
    }
}
