/*
 * Lists the connections that a user from an ARS or AD connection can reach through linked
 * object-type pairs, finds the user's mapped object in each target connector space, and resets or
 * changes its password there. GetAllAvailableConnections walks the linked connection pairs for
 * each ARS/AD source connection and packs the source connection id, connection pair id and types
 * pair id into ConnectionEntry.id. GetMappedObject parses that id back and follows the source
 * connector space, the mapping sub-storage and the target connector space to reach the target
 * object. ModifyPassword, reached through ResetPassword or ChangePassword, checks the
 * configuration again for each entry, sends an update request over a connector connection,
 * collects errors by connection name and reports each entry to OperationProgress subscribers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NLog;
using Torritix.QuickConnect.Server.ServiceEnvironments;

using Torritix.QuickConnect;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ConnectorSpace;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.Common.Collections;

using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServerCommon;
using WS = Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServerCommon.Properties;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.MappingStorage;

using UCM = Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server
{
    internal static class ArsAndAdUsersOperations
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Object class used to look the user up in the source space and to match, ignoring case,
        /// against the source-side object type of each types pair.
        /// </summary>
        private const string userObjectClass = "user";
        /// <summary>
        /// Connector ids, compared ignoring case, that make a connection a source for user password
        /// operations.
        /// </summary>
        private const string arsConnectorId = "ArsConnector";
        private const string adConnectorId = "AdConnector";
        /// <summary>
        /// Fixed InputId given to every history entry built by CreateHistoryEntry.
        /// </summary>
        private const int passwordManagerInputOperationId = -1;

        #region Password Operation Events

        /// <summary>
        /// Static backing delegate behind OperationProgress; handlers get a null sender because
        /// there is no instance to pass.
        /// </summary>
        static event EventHandler<PasswordManagerOperationEventArgs> operationProgress;
        public static event EventHandler<PasswordManagerOperationEventArgs> OperationProgress
        {
            add { operationProgress += value; }
            remove { operationProgress -= value; }
        }

        #endregion Password Operation Events

        #region Operations for Available Object Types for User Object

        /// <summary>
        /// With onlyAvailableForPwdSync false, every target linked to a user-type pair on an ARS or
        /// AD source is returned, including targets whose password sync is off; with true, only
        /// targets that can reset a password are returned. A target is dropped silently when its
        /// connection or connector info cannot be found.
        /// </summary>
        public static IEnumerable<ConnectionEntry> GetAllAvailableConnections(bool onlyAvailableForPwdSync)
        {
            log.Debug("GetAllAvailableConnections({0})", onlyAvailableForPwdSync);

            var resultSystems = new List<ConnectionEntry>();
            // ToDictionary throws on a duplicate key, so a duplicate connection id, or connector
            // ids differing only in case, fail the whole call.
            var connectionsMap =
                ConnectionConfigManager.EnumerateConnections().ToDictionary(conn => conn.Id);
            // Keyed ignoring case, so a connection's ConnectorId finds its info regardless of
            // letter case.
            var connectorInfoMap =
                Providers.LocalConnectorProvider.GetConnectorInfos().ToDictionary(conn => conn.Id, StringComparer.OrdinalIgnoreCase);
            var allLinkedConnectionsPairs =
                LinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs();

            foreach (var sourceConn in connectionsMap.Values.Where(connectorType =>
                                                       string.Equals(connectorType.ConnectorId, arsConnectorId,
                                                                     StringComparison.OrdinalIgnoreCase)
                                                       || string.Equals(connectorType.ConnectorId, adConnectorId,
                                                                        StringComparison.OrdinalIgnoreCase)))
            {
                foreach (LinkedObjectTypesPair typesPair in GetRelatedLinkedTypePairs(sourceConn.Id, userObjectClass,
                                                                                      allLinkedConnectionsPairs))
                {
                    // Example: for a types pair linking connection A to B, source A yields target
                    // B, and the target object type is read from the pair by B's id.
                    Guid targetConnectionId = GetAnotherSideConnectionId(typesPair, sourceConn.Id);
                    string targetObjectType = typesPair.ObjectType[targetConnectionId];

                    Connection targetConnection = null;
                    QcConnectorInfo targetConnectorInfo = null;

                    if (connectionsMap.TryGetValue(targetConnectionId, out targetConnection)
                        && connectorInfoMap.TryGetValue(targetConnection.ConnectorId, out targetConnectorInfo))
                    {
                        PasswordConfigurationEntry passwordEntry = null;
                        // passwordEntry stays null unless password sync is on and the target
                        // connector declares a password configuration for the target object type;
                        // the && short-circuit keeps canChangePassword from reading a null entry.
                        bool canResetPassword = targetConnection.PasswordSyncOptions.IsPasswordSyncEnabled
                            && targetConnectorInfo.PasswordsConfiguration.TryGetValue(targetObjectType,
                                                                                      out passwordEntry);
                        // Changing a password also needs an attribute for the old password; an
                        // empty OldPwdAttr allows a reset only.
                        bool canChangePassword = canResetPassword && !string.IsNullOrEmpty(passwordEntry.OldPwdAttr);

                        if (!onlyAvailableForPwdSync || canResetPassword)
                        {
                            var conEntry = new ConnectionEntry();

                            // Ugly hack to provide all necessary information to ResetPassword and ChangePassword methods
                            conEntry.id = String.Format("{0},{1},{2}", sourceConn.Id, typesPair.LinkedConnectionsPairId, typesPair.Id);

                            // projectId holds the target connection id; GetMappedObject and
                            // ModifyPassword take the target from it, not from the packed id.
                            conEntry.projectId = targetConnectionId;
                            conEntry.typeProcessorId = typesPair.Id;

                            conEntry.connectorInfoId = targetConnectorInfo.Id;
                            conEntry.name = targetConnection.Name;
                            conEntry.description = targetConnection.Description;
                            conEntry.targetObjectType = targetObjectType;
                            conEntry.isCanResetPassword = canResetPassword;
                            conEntry.isCanChangePassword = canChangePassword;

                            resultSystems.Add(conEntry);
                        }
                    }
                }
            }

            return resultSystems;
        }

        public static SystemEntry GetMappedObject(Guid userObjectGuid, ConnectionEntry connectionEntry, 
            out SystemEntry sourceObject, out Guid sourceConnectionId)
        {
            log.Debug("object Guid: {0}", userObjectGuid);
            log.Debug("connectedSystem.name: {0}", connectionEntry.name);
            log.Debug("connectedSystem.id: {0}", connectionEntry.id);
            log.Debug("connectedSystem.connectorInfoId: {0}", connectionEntry.connectorInfoId);
            log.Debug("connectedSystem.projectId: {0}", connectionEntry.projectId);
            log.Debug("connectedSystem.targetObjectType: {0}", connectionEntry.targetObjectType);
            log.Debug("connectedSystem.typeProcessorId: {0}", connectionEntry.typeProcessorId);

            // The target connection comes from projectId; the source connection and both pair ids
            // are unpacked from id, and that parse throws unless id holds exactly three
            // comma-separated GUIDs.
            Guid targetConnectionId = connectionEntry.projectId;

            Guid connectionsPairId, typesPairId = Guid.Empty;

            // connectionEntry.id - holds source connection Id
            ParseConnectionEntryId(connectionEntry.id, out sourceConnectionId, out connectionsPairId, out typesPairId);

            IConnectorSpace sourceConnectorSpace =
                DbManagers.ConnectorSpaceManager.GetConnectorSpace(sourceConnectionId, false);

            // The out parameter sourceObject must be assigned before any return, hence the
            // explicit null on this path; the later paths have already set it from GetObject.
            if (sourceConnectorSpace == null)
            {
                log.Debug("Source connector space doesn't exists!");

                sourceObject = null;
                return null;
            }

            // The user is looked up by its GUID under the user object class; callers receive
            // sourceObject even when a later target lookup fails.
            sourceObject = sourceConnectorSpace.GetObject(userObjectGuid, userObjectClass);

            if (sourceObject == null)
            {
                log.Debug("Source object doesn't exists in source connector space!");

                return null;
            }

            IMappingSubStorage mappingSubStorage = null;

            // The sub-storage is chosen by the connection pair id and the types pair id unpacked
            // from the entry id.
            if (!DbManagers.MappingStorageManager.TryGetMappingSubStorage(connectionsPairId, typesPairId,
                out mappingSubStorage))
            {
                log.Debug("Mapping sub storage doesn't exists!");

                return null;
            }

            // The mapping data found for the user's source GUID carries an anchor for each
            // connection; the target's anchor is read below.
            MappingData mappingData = mappingSubStorage.GetMappingDataFor(sourceConnectionId, userObjectGuid);

            if (mappingData == null)
            {
                log.Debug("Mapping data is not found!");

                return null;
            }

            IConnectorSpace targetConnectorSpace =
                DbManagers.ConnectorSpaceManager.GetConnectorSpace(targetConnectionId, false);

            if (targetConnectorSpace == null)
            {
                log.Debug("Target connector space doesnt exists!");

                return null;
            }

            // The target object is found by its anchor under the target object type recorded in
            // the entry.
            SystemEntry targetObject = targetConnectorSpace.GetObject(mappingData.Anchor[targetConnectionId],
                                                                      connectionEntry.targetObjectType);

            if (targetObject == null)
            {
                log.Debug("Target object doesn't exists in target connector space!");
            }

            // A null here is returned like the earlier misses; callers treat any null as not
            // mapped.
            return targetObject;
        }

        /// <summary>
        /// Keeps only the entries from GetAllAvailableConnections for which GetMappedObject finds a
        /// target for this user; exceptions from parsing an entry id or from the lookups are not
        /// caught here.
        /// </summary>
        public static IEnumerable<ConnectionEntry> GetAvailableConnectionsForUser(Guid userObjectGuid,
            bool onlyAvailableForPwdSync)
        {
            log.Debug("GetAvailableConnectionsForUser({0})", userObjectGuid);

            IEnumerable<ConnectionEntry> allConnections = GetAllAvailableConnections(onlyAvailableForPwdSync);

            var filteredConnections = new List<ConnectionEntry>();

            foreach (ConnectionEntry connection in allConnections)
            {
                Guid sourceConnectionId;
                SystemEntry sourceObject;

                if (GetMappedObject(userObjectGuid, connection,
                    out sourceObject, out sourceConnectionId) != null)
                {
                    filteredConnections.Add(connection);
                }
            }

            return filteredConnections;
        }

        /// <summary>
        /// Lazily yields the types pairs of each linked connection pair that includes connectionId,
        /// keeping those whose object type on that connection's side equals objectType, ignoring
        /// case; pairs that do not touch the connection are skipped before their types are read.
        /// </summary>
        private static IEnumerable<LinkedObjectTypesPair> GetRelatedLinkedTypePairs(
            Guid connectionId, string objectType, LinkedConnectionsPair[] allLinkedConnectionsPairs)
        {
            foreach (LinkedConnectionsPair linkedConnectionsPair in allLinkedConnectionsPairs)
            {
                if (linkedConnectionsPair.Connection1Id != connectionId
                    && linkedConnectionsPair.Connection2Id != connectionId)
                    continue;

                foreach (LinkedObjectTypesPair typesPair in linkedConnectionsPair.LinkedObjectTypePairs)
                {
                    if (!string.Equals(objectType, typesPair.ObjectType[connectionId],
                        StringComparison.OrdinalIgnoreCase))
                        continue;

                    yield return typesPair;
                }
            }
        }

        /// <summary>
        /// Returns the Guid of the second connection in the linkedPair.
        /// </summary>
        /// <param name="typesPair">Linked Object Type Pair.</param>
        /// <param name="knownConnectionId">Primary connection in the linkedPair.</param>
        /// <returns>The Guid of the second connection in the linkedPair.</returns>
        private static Guid GetAnotherSideConnectionId(LinkedObjectTypesPair typesPair, Guid knownConnectionId)
        {
            // Example: for pair (A, B), known A returns B and known B returns A; a known id that
            // matches neither side returns Connection1Id.
            if (typesPair.Connection1Id != knownConnectionId)
                return typesPair.Connection1Id;
            return typesPair.Connection2Id;
        }

        private static void ParseConnectionEntryId(string id, out Guid sourceConnectionId, out Guid connectionsPairId, out Guid typesPairId)
        {
            string[] stringIds = id.Split(new char[] { ',' });
            // Each part is parsed with new Guid, which throws FormatException on bad text before
            // the count check runs. Example: "g1,g2" with two valid GUIDs parses both and then
            // throws InvalidOperationException.
            Guid[] ids = stringIds.Select(stringId => { return new Guid(stringId); }).ToArray();

            if (ids.Length != 3)
            {
                throw new InvalidOperationException(string.Format("Invalid ConnectionEntry.id: {0}", id));
            }

            // The order matches the format written in GetAllAvailableConnections: source
            // connection, linked connections pair, types pair.
            sourceConnectionId = ids[0];

            connectionsPairId = ids[1];
            typesPairId = ids[2];
        }

        #endregion Operations for Available Object Typesfor User Object

        #region Operations with password

        /// <summary>
        /// Passes null as the old password, which selects ResetPassword and leaves the old-password
        /// attribute out of the request.
        /// </summary>
        public static bool ResetPassword(Guid userObjectGuid, string newPassword,
            IEnumerable<ConnectionEntry> connections, 
            out IDictionary<string, string> errors)
        {
            bool result = ModifyPassword(userObjectGuid, null, newPassword, connections,
                out errors);

            return result;
        }

        /// <summary>
        /// A null oldPassword here also runs as a reset, since ModifyPassword chooses the operation
        /// from oldPassword alone.
        /// </summary>
        public static bool ChangePassword(Guid userObjectGuid, string oldPassword, string newPassword,
            IEnumerable<ConnectionEntry> connections,
            out IDictionary<string, string> errors)
        {
            return ModifyPassword(userObjectGuid, oldPassword, newPassword, connections,
                out errors);
        }

        /// <summary>
        /// Raises OperationProgress with a null sender; ModifyPassword passes a null message for an
        /// entry that finished without error.
        /// </summary>
        private static void OnModifyPassword(PasswordOperation passwordOperation,
            string targetSystemName, string targetObjectId,
            string targetObjectType, string message)
        {
            var eventArgs = new PasswordManagerOperationEventArgs(passwordOperation, targetSystemName,
                targetObjectId, targetObjectType, message);

            if (operationProgress != null)
            {
                operationProgress(null, eventArgs);
            }
        }

        /// <summary>
        /// Each entry is handled on its own, so one failing target does not stop the rest; the
        /// result is true only when no entry recorded an error. A failed check before the request
        /// raises its own event and then continues past the final one, while success and caught
        /// exceptions fall through to the event at the end of the loop.
        /// </summary>
        private static bool ModifyPassword(Guid userObjectGuid, string oldPassword, string newPassword,
            IEnumerable<ConnectionEntry> connections, 
            out IDictionary<string, string> errors)
        {
            // Only null selects a reset, so ChangePassword with an empty old password still counts
            // as a change.
            PasswordOperation passwordOperation =
                oldPassword == null ? PasswordOperation.ResetPassword : PasswordOperation.ChangePassword;

            // Errors are keyed by connection name; an error for an entry sharing a name
            // with an earlier one replaces that earlier error.
            errors = new Dictionary<string, string>();

            foreach (var connectedSystem in connections)
            {
                string errorMessage = null;
                string targetSystemName = connectedSystem.name;
                string targetObjectType = connectedSystem.targetObjectType;
                // Stays "unknown" in events raised before the target object is found.
                string targetObjectId = "unknown";
                SystemEntry sourceObject = null;
                SystemEntry targetObject = null;
                Guid projectId = connectedSystem.projectId;
                Guid sourceConnectionId = Guid.Empty;

                try
                {
                    // The entry's isCanResetPassword flag is not consulted; the target connection,
                    // the sync option, the connector info and the password entry are all looked up
                    // again here.
                    Connection targetConnection =
                        ConnectionConfigManager.GetConnectionById(
                            projectId);

                    if (targetConnection == null)
                    {
                        errorMessage = ErrorStrings.CanNotObtainTargetConnection;
                        errors[connectedSystem.name] = errorMessage;
                        OnModifyPassword(passwordOperation, targetSystemName,
                            targetObjectId, targetObjectType, errorMessage);

                        continue;
                    }

                    if (!targetConnection.PasswordSyncOptions.IsPasswordSyncEnabled)
                    {
                        errorMessage = ErrorStrings.CanNotObtainPasswordConfigurationEntry;
                        errors[connectedSystem.name] = errorMessage;
                        OnModifyPassword(passwordOperation, targetSystemName,
                            targetObjectId, targetObjectType, errorMessage);

                        continue;
                    }

                    QcConnectorInfo targetConnectorInfo =
                        Providers.LocalConnectorProvider.GetConnectorInfoById(targetConnection.ConnectorId);

                    if (targetConnectorInfo == null)
                    {
                        errorMessage = ErrorStrings.CanNotObtainConnectorInfo;
                        errors[connectedSystem.name] = errorMessage;
                        OnModifyPassword(passwordOperation, targetSystemName,
                            targetObjectId, targetObjectType, errorMessage);

                        continue;
                    }

                    PasswordConfigurationEntry passwordConfigurationEntry = null;

                    if (!targetConnectorInfo.PasswordsConfiguration.TryGetValue(
                        connectedSystem.targetObjectType, out passwordConfigurationEntry))
                    {
                        errorMessage = ErrorStrings.CanNotObtainPasswordConfigurationEntry;
                        errors[connectedSystem.name] = errorMessage;
                        OnModifyPassword(passwordOperation, targetSystemName,
                            targetObjectId, targetObjectType, errorMessage);

                        continue;
                    }

                    // GetMappedObject returns null for every kind of miss, so each one is reported
                    // as ObjectsNotMapped; a malformed entry id throws instead and is caught
                    // below.
                    targetObject = GetMappedObject(userObjectGuid, connectedSystem,
                        out sourceObject, out sourceConnectionId);

                    if (targetObject == null)
                    {
                        errorMessage = ErrorStrings.ObjectsNotMapped;
                        errors[connectedSystem.name] = errorMessage;
                        OnModifyPassword(passwordOperation, targetSystemName, targetObjectId,
                            targetObjectType, errorMessage);

                        continue;
                    }

                    // Events name the target by its Name, or by an anchor built from the
                    // connection's unique id attributes when the name is empty.
                    targetObjectId = !string.IsNullOrEmpty(targetObject.Name) ?
                        targetObject.Name : AnchorBuilder.CreateAnchor(
                        targetObject, targetConnection.UniqueIdAttributes).ToString();

                    Request request = RequestFactory.CreateUpdateRequest();

                    UpdateRequest updateRequest = request.AsUpdateRequest();

                    // The new password replaces the value of the connector's password attribute;
                    // for a change, the old password goes into a second replace on OldPwdAttr.
                    updateRequest.Attributes.Add(new QcAttributeModification(passwordConfigurationEntry.PwdAttr,
                                       QcAttributeType.String, new string[] { newPassword }, QcAttributeOperation.Replace));

                    if (oldPassword != null)
                    {
                        updateRequest.Attributes.Add(new QcAttributeModification(passwordConfigurationEntry.OldPwdAttr,
                                           QcAttributeType.String, new string[] { oldPassword }, QcAttributeOperation.Replace));
                    }

                    IQcConnectorConnection connection =
                        Providers.QcConnectorConnectionProvider.GetConnection(targetConnection);

                    // Close runs in finally even if Open or Modify throws; the exception then
                    // reaches the outer catch and is recorded for this entry.
                    try
                    {
                        connection.Open();

                        // Id attributes are set on the connection only when it supports
                        // initialization and the connection configures at least one.
                        if (connection.IsSupportedIInitialization && targetConnection.UniqueIdAttributes.Count > 0)
                        {
                            connection.IdAttributes = targetConnection.UniqueIdAttributes;
                        }

                        connection.Modify(targetObject, request, targetConnection.UniqueIdAttributes);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the lookups or the request becomes this entry's error,
                    // and the event raised after the catch carries the same text.
                    errorMessage = Utils.BuildExceptionMessage(ex);
                    errors[connectedSystem.name] = errorMessage;
                }

                OnModifyPassword(passwordOperation, targetSystemName,
                    targetObjectId, targetObjectType, errorMessage);
            }

            // Any failed entry leaves at least one error in the dictionary, so false means some
            // entry failed.
            return errors.Count == 0;
        }

        #endregion Operations with password

        /// <summary>
        /// Builds a history record for a password operation; both times come from a single clock
        /// read, so the UTC and local values describe the same instant, and IsFailed is true
        /// exactly when message is non-empty.
        /// </summary>
        static PasswordOperationHistoryEntry CreateHistoryEntry(Guid sourceConnectionId, SystemEntry sourceObject,
            Guid targetConnectionId, SystemEntry targetObject, 
            string message)
        {
            DateTime now = DateTime.Now;

            PasswordOperationHistoryEntry historyEntry = new PasswordOperationHistoryEntry
            {
                InputId = passwordManagerInputOperationId,
                OriginalUtcTime = now.ToUniversalTime(),
                OperationTime = now,
                IsFailed = !string.IsNullOrEmpty(message),
                ErrorMessage = message,
                SourceConnectionId = sourceConnectionId,
                SourceObject = sourceObject,
                TargetConnectionId = targetConnectionId,
                TargetObject = targetObject,
                ServiceId = ServiceEnvironment.Instance.ServiceInstanceInfo.ServiceId,
                ServiceName = ServiceEnvironment.Instance.ServiceInstanceInfo.ComputerName,
            };

            return historyEntry;
        }
    }
}
