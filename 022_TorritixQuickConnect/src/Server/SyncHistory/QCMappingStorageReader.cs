/*
 * Reads, creates and removes manual mappings between objects held in two linked connections. A
 * lookup starts from an object's connection id and finds the linked connections pairs that contain
 * it. For each object type pair whose type on that side matches, it asks the mapping sub-storage
 * for mapping data by the object's anchor, then fetches the partner object from the other
 * connection's connector space. Mapping and unmapping both build the same manual MappingData from
 * the two objects' anchors. Mapping creates and saves missing pair configuration first, while
 * unmapping only looks up existing configuration. Failures inside map and unmap are logged and
 * returned as a message, but null arguments still throw.
 */
using System;
using System.Collections.Generic;

using Torritix.QuickConnect.ConnectorSpace;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.MappingStorage;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

using NLog;


namespace Torritix.QuickConnect.Server.SyncHistory
{
    /// <summary>
    /// Implements the IQCMappingStorageReader methods.
    /// </summary>
    public class QCMappingStorageReader : IQCMappingStorageReader
    {
        /// <summary>
        /// see IQCMappingStorageReader.GetMappedObjects
        /// </summary>
        public IEnumerable<QCObjectEntry> GetMappedObjects(QCObjectEntry obj)
        {
            // Because this method is an iterator, the null check runs only when enumeration
            // starts, so the exception surfaces on the first MoveNext rather than at the call.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            Guid connectionId1 = obj.ConnectionId;

            // Each pair that contains the object's connection is searched in turn, so an object
            // linked to several connections yields its mapped objects from all of them, one pair
            // after another.
            IEnumerable<LinkedConnectionsPair> connectionPairs = GetLinkedConnectionsPairs(connectionId1);

            foreach (LinkedConnectionsPair pair in connectionPairs)
            {
                foreach (var objectEntry in GetMappedObjects(obj, pair))
                {
                    yield return objectEntry;
                }
            }
        }

        /// <summary>
        /// see IQCMappingStorageReader.GetMappedObjects
        /// </summary>
        public IEnumerable<QCObjectEntry> GetMappedObjects(QCObjectEntry obj, Guid connectionId2)
        {
            // This overload is not an iterator, so a null obj throws at the call, unlike the
            // overload above.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            Guid connectionId1 = obj.ConnectionId;

            // Callers get an empty sequence, never null, when the two connections are not linked;
            // the sequence returned for a linked pair is still evaluated lazily.
            IEnumerable<QCObjectEntry> result = EmptyArray<QCObjectEntry>.Instance;

            LinkedConnectionsPair connectionsPair;
            if (TryGetLinkedConnectionsPair(connectionId1, connectionId2, out connectionsPair))
            {
                result = GetMappedObjects(obj, connectionsPair);
            }

            return result;
        }

        /// <summary>
        /// see IQCMappingStorageReader.MapObjects
        /// </summary>
        public bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
        {
            if (obj1 == null || obj2 == null)
            {
                // When both arguments are null, the reported parameter name is obj1.
                throw new ArgumentNullException(obj1 == null ? "obj1" : "obj2");
            }

            Guid connectionId1 = obj1.ConnectionId;
            Guid connectionId2 = obj2.ConnectionId;

            string objectType1 = obj1.ObjectEntry.ObjectType;
            string objectType2 = obj2.ObjectEntry.ObjectType;
            try
            {
                bool modified;
                LinkedConnectionsPair[] connectionsPairs = LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs();

                LinkedConnectionsPair connectionsPair = LinkedConnectionsPairUtils.GetExistingOrCreateNewItem(connectionsPairs, connectionId1, connectionId2, out modified);

                // The object type pair is looked up within the connections pair by both connection
                // ids and both object types, and is created if absent.
                LinkedObjectTypesPair item = connectionsPair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(connectionId1, connectionId2, objectType1, objectType2, out modified);

                // Configuration is written back only when the type pair lookup reports a change.
                if (modified)
                {
                    LinkedConnectionsPairConfigManager.SaveLinkedConnectionsPair(connectionsPair);
                }

                // This call passes true and uses the result without a null check, unlike
                // UnmapObjects, which passes false and treats a null sub-storage as nothing
                // mapped.
                IMappingSubStorage mappingSubStorage = DbManagers.MappingStorageManager.GetMappingSubStorage(item, true);

                Connection connection1 = ConnectionConfigManager.GetConnectionById(obj1.ConnectionId);
                Connection connection2 = ConnectionConfigManager.GetConnectionById(obj2.ConnectionId);

                MappingData mappingData = CreateMappingData(obj1, obj2, connection1, connection2);

                // The saved data is marked as a manual mapping and keyed by both objects' anchors.
                mappingSubStorage.SaveMappingData(mappingData);

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from configuration, storage or anchor building turns into a false
                // return, a warning log entry and the built message in errorMessage.
                string errMess = Utils.BuildExceptionMessage(ex);
                log.WarnException(errMess, ex);
                errorMessage = errMess;
            }

            return false;
        }

        /// <summary>
        /// see IQCMappingStorageReader.UnmapObjects
        /// </summary>
        public bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
        {
            if (obj1 == null || obj2 == null)
            {
                throw new ArgumentNullException(obj1 == null ? "obj1" : "obj2");
            }

            try
            {
                LinkedConnectionsPair connectionsPair;
                // A missing connections pair, a missing type pair or a missing sub-storage all
                // count as nothing to undo, so the method returns true with a message. Callers
                // must check for a non-null errorMessage as well as the return value.
                if (!TryGetLinkedConnectionsPair(obj1.ConnectionId, obj2.ConnectionId, out connectionsPair))
                {
                    errorMessage = "Objects were not mapped!";
                    return true;
                }

                Guid connectionId1 = obj1.ConnectionId;
                Guid connectionId2 = obj2.ConnectionId;
                string objectType1 = obj1.ObjectEntry.ObjectType;
                string objectType2 = obj2.ObjectEntry.ObjectType;
                LinkedObjectTypesPair item;
                // The type pair is found by the same four keys that MapObjects uses to create it.
                if (!connectionsPair.LinkedObjectTypePairs.TryGetItem(connectionId1, connectionId2, objectType1, objectType2, out item))
                {
                    errorMessage = "Objects were not mapped!";
                    return true;
                }

                IMappingSubStorage mappingSubStorage = DbManagers.MappingStorageManager.GetMappingSubStorage(item, false);
                if (mappingSubStorage == null)
                {
                    errorMessage = "Objects were not mapped!";
                    return true;
                }

                Connection connection1 = ConnectionConfigManager.GetConnectionById(obj1.ConnectionId);
                Connection connection2 = ConnectionConfigManager.GetConnectionById(obj2.ConnectionId);

                // The mapping data is built exactly as in MapObjects, so the anchors on both sides
                // identify the entry that mapping saved.
                MappingData mappingData = CreateMappingData(obj1, obj2, connection1, connection2);

                mappingSubStorage.Unmap(mappingData);

                errorMessage = null;
                return true;
            }
            catch (Exception ex)
            {
                string errMess = Utils.BuildExceptionMessage(ex);
                log.WarnException(errMess, ex);
                errorMessage = errMess;
            }

            return false;
        }

        /// <summary>
        /// Gets the list of the object entries which are mapped to the obj. The mapped objects will be
        /// from the endpoints specified in the linkedConnectionsPair.
        /// </summary>
        /// <param name="obj">The object entry, which is used to find the mapped objects.</param>
        /// <param name="linkedConnectionsPair">The pair which contains the connection endpoints.
        /// The method will search the mapped objects in the connection endpoints, except 
        /// the connection endpoint from which the obj is.</param>
        /// <returns>The mapped ObjectEntries. If no mapped objects are found, then an empty
        /// list is returned.</returns>
        private static IEnumerable<QCObjectEntry> GetMappedObjects(QCObjectEntry obj,
            LinkedConnectionsPair linkedConnectionsPair)
        {
            // Every step here runs lazily, one type pair per MoveNext, so configuration and
            // storage are read only while the caller enumerates.
            Guid connectionId1 = obj.ConnectionId;
            Connection connection1 = ConnectionConfigManager.GetConnectionById(connectionId1);
            string objectType1 = obj.ObjectEntry.ObjectType;

            // The other side of the pair is whichever id is not the object's own. For example,
            // with pair (A, B) and obj on B, connectionId2 is A.
            Guid connectionId2 = linkedConnectionsPair.Connection1Id == connectionId1 ? linkedConnectionsPair.Connection2Id : linkedConnectionsPair.Connection1Id;
            // If the other side has no connector space, the loop is skipped and the sequence ends
            // empty.
            IConnectorSpace connectorSpace2 = DbManagers.ConnectorSpaceManager.GetConnectorSpace(connectionId2, false);
            if (connectorSpace2 != null)
            {
                Connection connection2 = ConnectionConfigManager.GetConnectionById(connectionId2);
                string connectionName2 = connection2.Name;

                // A single mapping storage covers the whole connections pair; when there is none,
                // nothing is returned.
                IMappingStorage mappingStorage = DbManagers.MappingStorageManager.GetMappingStorage(linkedConnectionsPair, false);

                if (mappingStorage != null)
                {
                    foreach (LinkedObjectTypesPair objectType in linkedConnectionsPair.LinkedObjectTypePairs)
                    {
                        // Only type pairs whose type on obj's side equals obj's type are searched.
                        // The comparison ignores case, so "User" matches "user".
                        if (!string.Equals(objectType.ObjectType[connectionId1], objectType1, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        IMappingSubStorage mappingSubStorage = mappingStorage.GetSubStorage(objectType.Id);
                        // The anchor is built from the object's entry and its connection's unique
                        // id attributes, the same way CreateMappingData builds it, so this finds
                        // what MapObjects saved.
                        MappingData mappingData = mappingSubStorage.GetMappingDataFor(connectionId1,
                            AnchorBuilder.CreateAnchor(obj.ObjectEntry, connection1.UniqueIdAttributes));

                        if (mappingData == null)
                        {
                            continue;
                        }

                        // The partner's anchor is read under the other connection id, and the
                        // object is fetched using that side's type from the type pair.
                        Guid anchor = mappingData.Anchor[connectionId2];
                        SystemEntry object2 = connectorSpace2.GetObject(anchor, objectType.ObjectType[connectionId2]);

                        // Mapping data can point at an object that the connector space no longer
                        // returns; such entries are skipped rather than reported.
                        if (object2 == null)
                        {
                            continue;
                        }

                        // The result carries the other connection's name and id, not those of obj.
                        QCObjectEntry objectEntry = new QCObjectEntry(connectionName2, connectionId2, object2);
                        yield return objectEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the list of linked connections pairs, containing the connection with specified id.
        /// </summary>
        /// <param name="connectionId">The id of the connection.</param>
        /// <returns>The list of linked connections pairs.</returns>
        private static IEnumerable<LinkedConnectionsPair> GetLinkedConnectionsPairs(Guid connectionId)
        {
            // A pair matches when the connection is either its first or its second member, and
            // pairs are yielded in the order the configuration enumerates them.
            var connectionsPairs = LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs();

            foreach (LinkedConnectionsPair connectionsPair in connectionsPairs)
            {
                if (connectionsPair.Connection1Id == connectionId || connectionsPair.Connection2Id == connectionId)
                {
                    yield return connectionsPair;
                }
            }
        }

        /// <summary>
        /// Gets the linked connections pair, containing the connections with specified ids.
        /// </summary>
        /// <param name="connectionId1">The id of the first connection.</param>
        /// <param name="connectionId2">The id of the second connection.</param>
        /// <param name="connectionsPair">If the return value is true, the connectionsPair will hold
        /// the linked connections pair.</param>
        /// <returns>Boolean which indicates the success of the method.</returns>
        private static bool TryGetLinkedConnectionsPair(Guid connectionId1, Guid connectionId2,
            out LinkedConnectionsPair connectionsPair)
        {
            // The configured pairs are read again on every call, so each lookup reflects the
            // latest saved configuration.
            LinkedConnectionsPair[] linkedConnectionsPairs = LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs();

            return LinkedConnectionsPairUtils.TryGetItem(linkedConnectionsPairs, connectionId1, connectionId2, out connectionsPair);
        }

        /// <summary>
        /// Builds the mapping data.
        /// </summary>
        /// <param name="obj1">The first ObjectEntry.</param>
        /// <param name="obj2">The second ObjectEntry.</param>
        /// <param name="connection1">The connection for the first id.</param>
        /// <param name="connection2">The connection for the second id.</param>
        /// <returns>The mapping data</returns>
        private static MappingData CreateMappingData(QCObjectEntry obj1, QCObjectEntry obj2,
            Connection connection1, Connection connection2)
        {
            MappingData mappingData = new MappingData();
            // Both MapObjects and UnmapObjects pass data built here, so both use the ManualMapping
            // type.
            mappingData.MappingType = QcMappingType.ManualMapping;

            // add the first object
            mappingData.Anchor[obj1.ConnectionId] = AnchorBuilder.CreateAnchor(obj1.ObjectEntry, connection1.UniqueIdAttributes);

            // add the second object
            mappingData.Anchor[obj2.ConnectionId] = AnchorBuilder.CreateAnchor(obj2.ObjectEntry, connection2.UniqueIdAttributes);

            return mappingData;
        }

        /// <summary>
        /// The catch blocks in MapObjects and UnmapObjects share this one static logger.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
