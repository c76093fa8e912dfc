/*
 * Applies manual mapping changes to the execution storage of a mapping run and, after each save or
 * undo, broadcasts a fresh set of counters for that run. Both public methods look up the storage
 * by run id and throw InvalidOperationException when it is missing. They then let the storage's
 * mapping operations make the change and build the counters from the import storages and mapping
 * operations. Subscribers receive MappingCountersChangedEventArgs carrying the time, the run id
 * and the counters.
 */
using System;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Server
{
    class ManualMappingManager
    {
        private readonly IExecutionStorageManager executionStorageManager;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public ManualMappingManager(IExecutionStorageManager executionStorageManager)
        {
            this.executionStorageManager = executionStorageManager;
        }

        public event EventHandler<MappingCountersChangedEventArgs> MappingCountersChanged;

        public void SaveManualMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            var mappingStorage = GetMappingExecutionStorage(mappingRunId);
            mappingStorage.MappingOperations.SaveManualMappingOperation(operation);
            // Counters are rebuilt from storage after the change rather than adjusted, so they
            // reflect whatever the save actually did.
            OnMappingCountersChanged(mappingStorage);
        }

        public void UndoMappingOperation(long mappingRunId, IMappingOperation operation)
        {
            var mappingStorage = GetMappingExecutionStorage(mappingRunId);
            mappingStorage.MappingOperations.UndoMappingOperation(operation);
            OnMappingCountersChanged(mappingStorage);
        }

        private IMappingExecutionStorage GetMappingExecutionStorage(long mappingRunId)
        {
            var mappingStorage = executionStorageManager.GetMappingExecutionStorage(mappingRunId);
            if (mappingStorage == null)
            {
                // This throws before any change is made, so a missing run leaves nothing half
                // applied and raises no event.
                throw new InvalidOperationException(string.Format("Execution storage for runId: '{0}' is not found!", mappingRunId));
            }
            return mappingStorage;
        }

        private void OnMappingCountersChanged(IMappingExecutionStorage mappingExecutionStorage)
        {
            // Copying the delegate first means a subscriber removed on another thread between the
            // null check and the call cannot cause a null reference.
            var handlerCopy = MappingCountersChanged;
            if (handlerCopy != null)
            {
                // Counters are computed only when someone is subscribed, since building them
                // queries the storage many times.
                var eventArgs = CreateEventArgs(mappingExecutionStorage);
                // Handlers are called one by one so that an exception from one is logged as a
                // warning and the rest still run. With a plain event call, the first exception
                // would stop the chain and reach the caller.
                var invocationList = handlerCopy.GetInvocationList();
                foreach (var handler in invocationList)
                {
                    try
                    {
                        var typedHandler = (EventHandler<MappingCountersChangedEventArgs>)handler;
                        typedHandler(this, eventArgs);
                    }
                    catch (Exception e)
                    {
                        log.WarnException("Call of the event handler failed!", e);
                    }
                }
            }
        }

        private MappingCountersChangedEventArgs CreateEventArgs(IMappingExecutionStorage mappingExecutionStorage)
        {
            var counters = new QcCounterCollection();

            var mappingRunId = mappingExecutionStorage.RunId;
            var configuration = mappingExecutionStorage.RunConfiguration.LinkedTypesPairConfiguration;
            var connection1Id = configuration.Connection1Id;
            var connection2Id = configuration.Connection2Id;

            // Each counter type is added twice, once per connection of the linked types pair,
            // giving fourteen counters in all.
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, connection1Id),
                                   mappingExecutionStorage.GetImportStorage(connection1Id).GetImportedObjectsCount()));
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, connection2Id),
                                   mappingExecutionStorage.GetImportStorage(connection2Id).GetImportedObjectsCount()));

            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, connection1Id),
                                   mappingExecutionStorage.GetImportStorage(connection1Id).GetImportedFilteredObjectsCount()));
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, connection2Id),
                                   mappingExecutionStorage.GetImportStorage(connection2Id).GetImportedFilteredObjectsCount()));

            // The already-mapped, to-map and to-unmap counts cover the pair as a whole, so both
            // connections get the same value. With 5 new mapping operations, ObjectsToMap is 5 for
            // connection1 and 5 for connection2.
            var mappedObjectsCount = mappingExecutionStorage.MappingOperations.GetAlreadyMappedOperationsCount();
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, connection1Id),
                                   mappedObjectsCount));
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, connection2Id),
                                   mappedObjectsCount));

            var mappingOperationsCount = mappingExecutionStorage.MappingOperations.GetNewMappingOperationsCount();
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, connection1Id),
                                   mappingOperationsCount));
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, connection2Id),
                                   mappingOperationsCount));

            var clearMappingOperationsCount = mappingExecutionStorage.MappingOperations.GetClearMappingOperationsCount();
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, connection1Id),
                                   clearMappingOperationsCount));
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, connection2Id),
                                   clearMappingOperationsCount));

            // Ambiguity and not-mapped counts are requested per connection, so the two sides can
            // differ.
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, connection1Id),
                                   mappingExecutionStorage.MappingOperations.GetAmbiguityObjectsCount(connection1Id)));
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, connection2Id),
                                   mappingExecutionStorage.MappingOperations.GetAmbiguityObjectsCount(connection2Id)));

            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, connection1Id),
                                  mappingExecutionStorage.MappingOperations.GetNotMappedObjectsCount(connection1Id)));
            counters.Add(new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, connection2Id),
                                  mappingExecutionStorage.MappingOperations.GetNotMappedObjectsCount(connection2Id)));

            // The time is local, not UTC.
            return new MappingCountersChangedEventArgs(DateTime.Now, mappingRunId, counters);
        }
    }

    public class MappingCountersChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Fields are set only in the constructor. The counters collection is held by reference,
        /// not copied, so changes made to it after construction show through Counters.
        /// </summary>
        private readonly DateTime time;
        private readonly long mappingRunId;
        private readonly QcCounterCollection counters;

        public MappingCountersChangedEventArgs(DateTime time, long mappingRunId,
                                               QcCounterCollection counters)
        {
            this.time = time;
            this.mappingRunId = mappingRunId;
            this.counters = counters;
        }

        public DateTime Time
        {
            get { return time; }
        }

        public long MappingRunId
        {
            get { return mappingRunId; }
        }

        public QcCounterCollection Counters
        {
            get { return counters; }
        }
    }
}
