/*
 * Builds a fixed set of mapping-run counters for a pair of connections from a counter collection
 * keyed by counter type and connection id. The constructor looks up each counter once and wraps it
 * with a readable description. It also computes the in-scope count, which is not read from the
 * collection. Per-connection counters are returned by matching a requested id against the two ids
 * given at construction. Mutual counters are exposed as public properties for the first connection
 * and as internal properties with a 1 suffix for the second.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides access to identity management dat
    /// </summary>
    public class QcMappingRunCounters
    {
        /// <summary>
        /// Description templates. Those containing {0} are formatted with a connection name in the
        /// constructor; the others are used unchanged for both connections.
        /// </summary>
        private const string ProcessedObjDescription = "Processed objects in '{0}'";
        private const string ProcessedObjWithInfosDescription = "Processed objects selected or merged from duplicates in '{0}'";
        private const string ObjOutOfScopeDescription = "Objects not meeting scope conditions in '{0}'";
        private const string ObjInScopeDescription = "Objects meeting scope conditions in '{0}'";
        private const string MappedObjDescription = "Mapped objects";
        private const string NotMappedObjDescription = "Not mapped objects in '{0}'";
        private const string ObjToMapDescription = "Objects to map";
        private const string ObjToUnmapDescription = "Objects to unmap";
        private const string AmbiguitiesDescription = "Ambiguities in '{0}'";
        private const string ObjMappedThisRunDescription = "Objects mapped in this run";
        private const string ObjUnmappedThisRunDescription = "Objects unmapped in this run";
        /// <summary>
        /// The two ids that every Get...Counter method compares against. A counter for any other id
        /// cannot be obtained from this object.
        /// </summary>
        private readonly Guid connectionId1;
        private readonly Guid connectionId2;
        /// <summary>
        /// Wrapped counters for the first connection. Each is assigned once in the constructor and
        /// is readonly afterwards.
        /// </summary>
        private readonly QcCounter connection1ImportedObjectsCounter;
        private readonly QcCounter connection1ArrangedFromDuplicatesObjectsCounter;
        private readonly QcCounter connection1FilteredObjectsCounter;
        private readonly QcCounter connection1NotFilteredObjectsCounter;
        private readonly QcCounter connection1NotMappedObjectsCounter;
        private readonly QcCounter connection1AmbiguityObjectsCounter;
        /// <summary>
        /// The same six counters for the second connection, filled by a parallel block of lookups
        /// in the constructor.
        /// </summary>
        private readonly QcCounter connection2ImportedObjectsCounter;
        private readonly QcCounter connection2ArrangedFromDuplicatesObjectsCounter;
        private readonly QcCounter connection2FilteredObjectsCounter;
        private readonly QcCounter connection2NotFilteredObjectsCounter;
        private readonly QcCounter connection2NotMappedObjectsCounter;
        private readonly QcCounter connection2AmbiguityObjectsCounter;
        /// <summary>
        /// Mutual counters come in pairs. The field without a suffix holds the counter looked up
        /// with connectionId1, and the field ending in 1 holds the one looked up with
        /// connectionId2.
        /// </summary>
        private readonly QcCounter alreadyMappedObjectsCounter;
        private readonly QcCounter alreadyMappedObjectsCounter1;
        private readonly QcCounter objectsToMapCounter;
        private readonly QcCounter objectsToMapCounter1;
        private readonly QcCounter objectsToUnmapCounter;
        private readonly QcCounter objectsToUnmapCounter1;
        private readonly QcCounter mappedObjectsCounter;
        private readonly QcCounter mappedObjectsCounter1;
        private readonly QcCounter unmappedObjectsCounter;
        private readonly QcCounter unmappedObjectsCounter1;

        /// <summary>
        /// Each lookup uses a descriptor made of a counter type plus a connection id, so the same
        /// type yields separate counters for the two connections. The names only go into
        /// description text; the ids alone choose which counters are picked.
        /// </summary>
        internal QcMappingRunCounters(QcCounterCollection counters, Guid connectionId1, Guid connectionId2, string connectionName1, string connectionName2)
        {
            this.connectionId1 = connectionId1;
            this.connectionId2 = connectionId2;

            //connection 1 counters
            IQcCounter importedObjectsCounter1;
            // The Boolean result of TryGetValue is ignored. Whatever the out variable holds after
            // a failed lookup is wrapped just like a found counter.
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, connectionId1),
                                 out importedObjectsCounter1);
            // Example: for a connection named HR, the description becomes Processed objects in
            // 'HR'.
            connection1ImportedObjectsCounter = new QcCounter(importedObjectsCounter1,
                                                                 string.Format(ProcessedObjDescription, connectionName1));

            IQcCounter duplicateObjectsCounter1;
            counters.TryGetValue(
                new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, connectionId1),
                out duplicateObjectsCounter1);
            // Uses the longer duplicates template, so the text reads Processed objects selected or
            // merged from duplicates in 'HR' for a connection named HR.
            connection1ArrangedFromDuplicatesObjectsCounter = new QcCounter(duplicateObjectsCounter1,
                                                                               string.Format(
                                                                                   ProcessedObjWithInfosDescription, connectionName1));

            IQcCounter cancelledObjectsCounter1;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, connectionId1),
                                 out cancelledObjectsCounter1);
            // The local name says cancelled, but the counter looked up is FilteredObjects. It is
            // described as objects not meeting scope conditions.
            connection1FilteredObjectsCounter = new QcCounter(cancelledObjectsCounter1,
                                                                 string.Format(ObjOutOfScopeDescription, connectionName1));

            // The in-scope count is not looked up. It is computed as processed minus out of scope,
            // and it takes its IsCompleted and DetailsAvailable flags from the processed counter.
            // Example: 100 processed and 30 filtered give 70 in scope. The two wrappers it reads
            // must therefore be built before this line.
            var inScopeObjectsCounter1 = new QcCounterImpl(
                new ObjectsCounterDescriptor(QcCounterType.NotFilteredObjects, connectionId1),
                connection1ImportedObjectsCounter.Value - connection1FilteredObjectsCounter.Value,
                connection1ImportedObjectsCounter.IsCompleted,
                connection1ImportedObjectsCounter.DetailsAvailable);

            connection1NotFilteredObjectsCounter = new QcCounter(inScopeObjectsCounter1,
                                                                    string.Format(ObjInScopeDescription, connectionName1));

            IQcCounter notMappedObjectsCounter;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, connectionId1),
                                 out notMappedObjectsCounter);
            // This local has no suffix but holds the first connection's not-mapped counter. The
            // second connection uses a separate local declared further down.
            connection1NotMappedObjectsCounter = new QcCounter(notMappedObjectsCounter,
                                                                  string.Format(NotMappedObjDescription, connectionName1));

            IQcCounter ambiguitiesCounter;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, connectionId1),
                                 out ambiguitiesCounter);
            connection1AmbiguityObjectsCounter = new QcCounter(ambiguitiesCounter,
                                                                  string.Format(AmbiguitiesDescription, connectionName1));

            //connection 2 counters
            IQcCounter importedObjectsCounter2;
            // The second connection repeats the same lookups in the same order, using
            // connectionId2 and connectionName2.
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ImportedObjects, connectionId2),
                                 out importedObjectsCounter2);
            connection2ImportedObjectsCounter = new QcCounter(importedObjectsCounter2,
                                                                 string.Format(ProcessedObjDescription, connectionName2));

            IQcCounter duplicateObjectsCounter2;
            counters.TryGetValue(
                new ObjectsCounterDescriptor(QcCounterType.ImportObjectsArrangedFromDuplicates, connectionId2),
                out duplicateObjectsCounter2);
            connection2ArrangedFromDuplicatesObjectsCounter = new QcCounter(duplicateObjectsCounter2,
                                                                               string.Format(
                                                                                   ProcessedObjWithInfosDescription, connectionName2));

            IQcCounter cancelledObjectsCounter2;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.FilteredObjects, connectionId2),
                                 out cancelledObjectsCounter2);
            connection2FilteredObjectsCounter = new QcCounter(cancelledObjectsCounter2,
                                                                 string.Format(ObjOutOfScopeDescription, connectionName2));

            // Same derivation for the second connection. It reads the processed and out-of-scope
            // wrappers built just above, so 50 processed and 5 filtered give 45 in scope.
            var inScopeObjectsCounter2 = new QcCounterImpl(
                new ObjectsCounterDescriptor(QcCounterType.NotFilteredObjects, connectionId2),
                connection2ImportedObjectsCounter.Value - connection2FilteredObjectsCounter.Value,
                connection2ImportedObjectsCounter.IsCompleted,
                connection2ImportedObjectsCounter.DetailsAvailable);

            connection2NotFilteredObjectsCounter = new QcCounter(inScopeObjectsCounter2,
                                                                    string.Format(ObjInScopeDescription, connectionName2));

            IQcCounter notMappedObjectsCounter2;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, connectionId2),
                                 out notMappedObjectsCounter2);
            connection2NotMappedObjectsCounter = new QcCounter(notMappedObjectsCounter2,
                                                                  string.Format(NotMappedObjDescription, connectionName2));

            IQcCounter ambiguitiesCounter2;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, connectionId2),
                                 out ambiguitiesCounter2);
            connection2AmbiguityObjectsCounter = new QcCounter(ambiguitiesCounter2,
                                                                  string.Format(AmbiguitiesDescription, connectionName2));

            //Mutual Counters
            IQcCounter internalAlreadyMappedObjectsCounter;
            // Each mutual counter type reuses one local for both lookups. The local is wrapped for
            // the first connection before the second lookup overwrites it, so moving a wrapper
            // below the next TryGetValue would give both fields the second connection's counter.
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, connectionId1),
                                 out internalAlreadyMappedObjectsCounter);
            // Mutual descriptions contain no connection name, so the wrappers for both connections
            // carry identical text.
            alreadyMappedObjectsCounter = new QcCounter(internalAlreadyMappedObjectsCounter, MappedObjDescription);

            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, connectionId2),
                                 out internalAlreadyMappedObjectsCounter);
            alreadyMappedObjectsCounter1 = new QcCounter(internalAlreadyMappedObjectsCounter, MappedObjDescription);

            IQcCounter internalObjectsToMapCounter;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, connectionId1),
                                 out internalObjectsToMapCounter);
            // The first connection's objects-to-map counter is wrapped here, before the second
            // lookup reuses internalObjectsToMapCounter.
            objectsToMapCounter = new QcCounter(internalObjectsToMapCounter, ObjToMapDescription);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, connectionId2),
                                 out internalObjectsToMapCounter);
            objectsToMapCounter1 = new QcCounter(internalObjectsToMapCounter, ObjToMapDescription);

            IQcCounter internalObjectsToUnmapCounter;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, connectionId1),
                                 out internalObjectsToUnmapCounter);
            // Wrapped before the lookup for connectionId2 replaces internalObjectsToUnmapCounter.
            objectsToUnmapCounter = new QcCounter(internalObjectsToUnmapCounter, ObjToUnmapDescription);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, connectionId2),
                                 out internalObjectsToUnmapCounter);
            objectsToUnmapCounter1 = new QcCounter(internalObjectsToUnmapCounter, ObjToUnmapDescription);

            IQcCounter internalMappedObjectsCounter;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, connectionId1),
                                 out internalMappedObjectsCounter);
            // This wraps the MappedObjects type with the text Objects mapped in this run. The
            // AlreadyMappedObjects type above uses the text Mapped objects.
            mappedObjectsCounter = new QcCounter(internalMappedObjectsCounter, ObjMappedThisRunDescription);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.MappedObjects, connectionId2),
                                  out internalMappedObjectsCounter);
            mappedObjectsCounter1 = new QcCounter(internalMappedObjectsCounter, ObjMappedThisRunDescription);

            IQcCounter internalUnmappedObjectsCounter;
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.UnmappedObjects, connectionId1),
                                 out internalUnmappedObjectsCounter);
            // Same order rule as the other mutual pairs: the first connection's wrapper is built
            // before the shared local is overwritten.
            unmappedObjectsCounter = new QcCounter(internalUnmappedObjectsCounter, ObjUnmappedThisRunDescription);
            counters.TryGetValue(new ObjectsCounterDescriptor(QcCounterType.UnmappedObjects, connectionId2),
                                 out internalUnmappedObjectsCounter);
            unmappedObjectsCounter1 = new QcCounter(internalUnmappedObjectsCounter, ObjUnmappedThisRunDescription);
        }

        /// <summary>
        /// Returns already mapped objects counter
        /// </summary>
        public QcCounter MappedObjects
        {
            // Public callers only see the counter looked up with connectionId1. The second
            // connection's value is reachable only inside the assembly, through MappedObjects1.
            get
            {
                return alreadyMappedObjectsCounter;
            }
        }

        /// <summary>
        /// Returns already mapped objects counter (connection 2)
        /// </summary>
        internal QcCounter MappedObjects1
        {
            // Same counter type as MappedObjects, but looked up with connectionId2.
            get
            {
                return alreadyMappedObjectsCounter1;
            }
        }

        /// <summary>
        /// Returns objects to map counter
        /// </summary>
        public QcCounter ObjectsToMap
        {
            // Counter of type ObjectsToMap under connectionId1.
            get
            {
                return objectsToMapCounter;
            }
        }

        /// <summary>
        /// Returns objects to map counter (connection 2)
        /// </summary>
        internal QcCounter ObjectsToMap1
        {
            // Counter of type ObjectsToMap under connectionId2.
            get
            {
                return objectsToMapCounter1;
            }
        }

        /// <summary>
        /// Returns objects to unmap counter
        /// </summary>
        public QcCounter ObjectsToUnmap
        {
            // Counter of type ObjectsToUnmap under connectionId1.
            get
            {
                return objectsToUnmapCounter;
            }
        }


        /// <summary>
        /// Returns objects to unmap counter (connection 2)
        /// </summary>
        internal QcCounter ObjectsToUnmap1
        {
            // Counter of type ObjectsToUnmap under connectionId2.
            get
            {
                return objectsToUnmapCounter1;
            }
        }

        /// <summary>
        /// Returns objects mapped in this run counter
        /// </summary>
        public QcCounter ObjectsMappedInThisRun
        {
            // Counter of type MappedObjects under connectionId1.
            get
            {
                return mappedObjectsCounter;
            }
        }

        /// <summary>
        /// Returns objects mapped in this run counter (connection 2)
        /// </summary>
        internal QcCounter ObjectsMappedInThisRun1
        {
            // Counter of type MappedObjects under connectionId2.
            get
            {
                return mappedObjectsCounter1;
            }
        }

        /// <summary>
        /// Returns objects unmapped in this run counter
        /// </summary>
        public QcCounter ObjectsUnmappedInThisRun
        {
            // Counter of type UnmappedObjects under connectionId1.
            get
            {
                return unmappedObjectsCounter;
            }
        }

        /// <summary>
        /// Returns objects unmapped in this run counter (connection 2)
        /// </summary>
        internal QcCounter ObjectsUnmappedInThisRun1
        {
            // Counter of type UnmappedObjects under connectionId2.
            get
            {
                return unmappedObjectsCounter1;
            }
        }

        /// <summary>
        /// Returns processed objects counter by connection id
        /// </summary>
        /// <param name="connectionId">Connection id</param>
        /// <returns></returns>
        public QcCounter GetProcessedObjectsCounter(Guid connectionId)
        {
            // The first id is tested first, so if both constructor ids were equal, the first
            // connection's counter is returned. Every other Get...Counter method below follows
            // this same order.
            if (connectionId1 == connectionId) return connection1ImportedObjectsCounter;
            if (connectionId2 == connectionId) return connection2ImportedObjectsCounter;
            
            // Any id other than the two given at construction throws, with connectionId as the
            // parameter name.
            throw new ArgumentOutOfRangeException("connectionId");
        }

        /// <summary>
        /// Returns objects formed from duplicates counter by connection id
        /// </summary>
        /// <param name="connectionId">Connection id</param>
        /// <returns></returns>
        public QcCounter GetObjectsFormedFromDuplicates(Guid connectionId)
        {
            // Returns the wrapper described as processed objects selected or merged from
            // duplicates for the matching connection.
            if (connectionId1 == connectionId) return connection1ArrangedFromDuplicatesObjectsCounter;
            if (connectionId2 == connectionId) return connection2ArrangedFromDuplicatesObjectsCounter;
            throw new ArgumentOutOfRangeException("connectionId");
        }

        /// <summary>
        /// Returns out of scope objects counter by connection id
        /// </summary>
        /// <param name="connectionId">Connection id</param>
        /// <returns></returns>
        public QcCounter GetOutOfScopeObjectsCounter(Guid connectionId)
        {
            // Returns the FilteredObjects wrapper. Its value is the one subtracted when the
            // in-scope count is computed.
            if (connectionId1 == connectionId) return connection1FilteredObjectsCounter;
            if (connectionId2 == connectionId) return connection2FilteredObjectsCounter;
            throw new ArgumentOutOfRangeException("connectionId");
        }

        /// <summary>
        /// Returns in scope objects counter by connection id
        /// </summary>
        /// <param name="connectionId">Connection id</param>
        /// <returns></returns>
        public QcCounter GetInScopeObjectsCounter(Guid connectionId)
        {
            // Returns the counter computed in the constructor rather than one from the collection.
            // Its value stays fixed at processed minus out of scope, for example 70 for 100 and
            // 30.
            if (connectionId1 == connectionId) return connection1NotFilteredObjectsCounter;
            if (connectionId2 == connectionId) return connection2NotFilteredObjectsCounter;
            throw new ArgumentOutOfRangeException("connectionId");
        }

        /// <summary>
        /// Returns not mapped objects counter by connection id
        /// </summary>
        /// <param name="connectionId">Connection id</param>
        /// <returns></returns>
        public QcCounter GetNotMappedObjectsCounter(Guid connectionId)
        {
            // Returns the NotMappedObjects wrapper for the matching connection. The constructor
            // builds it for both connections.
            if (connectionId1 == connectionId) return connection1NotMappedObjectsCounter;
            if (connectionId2 == connectionId) return connection2NotMappedObjectsCounter;
            throw new ArgumentOutOfRangeException("connectionId");
        }

        /// <summary>
        /// Returns ambiguities counter by connection id
        /// </summary>
        /// <param name="connectionId">Connection id</param>
        /// <returns></returns>
        public QcCounter GetAmbiguitiesCounter(Guid connectionId)
        {
            // Returns the AmbiguityObjects wrapper for the matching connection. An unknown id
            // throws, as in the other lookups.
            if (connectionId1 == connectionId) return connection1AmbiguityObjectsCounter;
            if (connectionId2 == connectionId) return connection2AmbiguityObjectsCounter;
            throw new ArgumentOutOfRangeException("connectionId");
        }
    }
}
