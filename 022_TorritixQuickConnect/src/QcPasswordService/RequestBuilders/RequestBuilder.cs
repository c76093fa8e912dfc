/*
 * Turns an InputRecord that describes a password change on a source object into a
 * PasswordOperationEntry for the mapped object on the rule's target connection. BuildRequest calls
 * CreatePasswordOperation, which relies on CreatePasswordOperationStub to resolve the mapping
 * sub-storage, the mapping for the source object, both connector spaces and both system entries.
 * The stub stops at the first lookup that fails, raising a warning status and returning null. It
 * also skips the change when the target's stored password hash matches the new password. Any
 * exception is caught in BuildRequest, reported as a warning and logged, so callers only ever get
 * an entry or null.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.ServerCommon.Properties;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.UnifiedConnectorModel;
using LogManager = NLog.LogManager;
using Logger = NLog.Logger;

namespace Torritix.QuickConnect.QcPasswordService.RequestBuilders
{
    /// <summary>
    /// Class used for building <see cref="PasswordOperationEntry"/> form <see cref="InputRecord"/>.
    /// </summary>
    internal class RequestBuilder
    {
        /// <summary>
        /// Each path that makes BuildRequest return null raises exactly one Warning status through
        /// this manager.
        /// </summary>
        ImmediateStatusManager<BuildingRequestStatus> statusManager;
        /// <summary>
        /// Shared with the caller and changed while building: the stub stores the resolved source
        /// and target entries in it.
        /// </summary>
        RequestBuilderContext context;

        /// <summary>
        /// Initializes the <see cref="RequestBuilder"/> instance.
        /// </summary>
        /// <param name="context">RequestBuilderContext for building.</param>
        /// <param name="statusManager">statusManager used for signaling status events.</param>
        public RequestBuilder(RequestBuilderContext context, ImmediateStatusManager<BuildingRequestStatus> statusManager)
        {
            this.statusManager = statusManager;
            this.context = context;
        }

        /// <summary>
        /// Creates 'PasswordOperationEntry' with informatin given from InputRecord.
        /// </summary>
        /// <param name="inputRecord">InputRecord</param>
        /// <returns>Request to apply</returns>
        public PasswordOperationEntry BuildRequest(InputRecord inputRecord)
        {
            try
            {
                return CreatePasswordOperation(inputRecord, context);
            }
            catch (Exception e)
            {
                // This warning passes a null context, unlike the stub's warnings, and carries the
                // exception's message. For example, a malformed ObjectId makes new Guid throw a
                // FormatException, which is reported from here.
                statusManager.RaiseEvent(new BuildingRequestStatus(
                    inputRecord, null, e.Message, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                log.ErrorException(string.Empty, e);
            }

            return null;
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Adds the password and rule id to the stub and logs the pair. GetWorkingObjectStringId
        /// dereferences both entries, and the stub only returns an entry once both have been found
        /// non-null.
        /// </summary>
        PasswordOperationEntry CreatePasswordOperation(InputRecord inputRecord, RequestBuilderContext context)
        {
            PasswordOperationEntry po = CreatePasswordOperationStub(inputRecord, context);
            if (po == null)
            {
                return null;
            }

            po.Password = inputRecord.Password;
            po.RuleId = context.Rule.Id;

            log.Debug("found password synchronization pair: src={0}, dst={1}",
                      GetWorkingObjectStringId(context.SourceConnection, po.SourceObject),
                      GetWorkingObjectStringId(context.TargetConnection, po.TargetObject));

            return po;
        }

        PasswordOperationEntry CreatePasswordOperationStub(InputRecord inputRecord, RequestBuilderContext context)
        {
            // A string that is not a valid Guid throws here, and BuildRequest catches that
            // exception.
            Guid objectId = new Guid(inputRecord.ObjectId);

            IMappingSubStorage mappingSubStorage;
            // The sub-storage is keyed by the linked connections pair id and the linked object
            // types pair id taken from the context.
            if (!DbManagers.MappingStorageManager.TryGetMappingSubStorage(context.LinkedObjectTypesPair.LinkedConnectionsPairId,
                context.LinkedObjectTypesPair.Id, out mappingSubStorage))
            {
                // mapping storage not available or storage not initialized
                statusManager.RaiseEvent(new BuildingRequestStatus(
                    inputRecord, context, ErrorStrings.ObjectsNotMapped, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            // get mapping for source (password changed at source)
            MappingData mappingData = mappingSubStorage.GetMappingDataFor(context.SourceConnection.Id, objectId);
            // The mapping was looked up by the source connection id and the object id from the
            // record.
            if (mappingData == null)
            {
                // not mapped
                statusManager.RaiseEvent(new BuildingRequestStatus(
                   inputRecord, context, ErrorStrings.ObjectsNotMapped, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            // get system entries
            IConnectorSpace sourceConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(context.SourceConnection.Id, false);
            // A missing connector space is reported with the same out-of-scope message as a
            // missing object on that side.
            if (sourceConnectorSpace == null)
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                   inputRecord, context, ErrorStrings.SourceObjectIsOutOfScope, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            IConnectorSpace targetConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(context.TargetConnection.Id, false);
            if (targetConnectorSpace == null)
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                   inputRecord, context, ErrorStrings.TargetObjectIsOutOfScope, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            // Each side's anchor is read from the mapping by its connection id. The target anchor
            // also becomes TargetObjectId, while SourceObjectId keeps the record's object id.
            Guid sourceAnchor = mappingData.Anchor[context.SourceConnection.Id];
            SystemEntry sourceObject = sourceConnectorSpace.GetObject(
                sourceAnchor, context.Rule.SourceObjectType);
            if (sourceObject == null)
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                   inputRecord, context, ErrorStrings.SourceObjectIsOutOfScope, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }
            // The context is updated as each object is found. When a later check fails,
            // SouceObject may already hold this record's entry.
            context.SouceObject = sourceObject;
            Guid targetAnchor = mappingData.Anchor[context.TargetConnection.Id];
            SystemEntry targetObject = targetConnectorSpace.GetObject(
                targetAnchor, context.Rule.TargetObjectType);
            if (targetObject == null)
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                   inputRecord, context, ErrorStrings.TargetObjectIsOutOfScope, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }
            context.TargetObject = targetObject;

            Guid pwdHash = targetConnectorSpace.GetPwdHash(targetAnchor.ToString());
            // If GetPwdHash returns H and CreateMD5Hash of the new password also returns H, the
            // entry is dropped with NewAndOldPwdHashAreEquals. If GetPwdHash returns
            // default(Guid), the comparison is skipped and the entry is built.
            if (!pwdHash.Equals(default(Guid)) &&
                pwdHash == ServiceEnvironment.Instance.SharedEncryption.CreateMD5Hash(inputRecord.Password))
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                    inputRecord, context, ErrorStrings.NewAndOldPwdHashAreEquals, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            // A new entry starts unapplied: no ApplyTime, not failed, zero retries, and tagged
            // with this service's id. The password is not set here; CreatePasswordOperation adds
            // it.
            PasswordOperationEntry pse = new PasswordOperationEntry
                                         {
                                             InputId = inputRecord.Id,
                                             OriginalUtcTime = inputRecord.UtcTime,
                                             ApplyTime = null,
                                             RuleId = context.Rule.Id,
                                             SourceConnectionId = context.SourceConnection.Id,
                                             SourceObject = sourceObject,
                                             SourceObjectId = objectId,
                                             TargetConnectionId = context.TargetConnection.Id,
                                             TargetObject = targetObject,
                                             TargetObjectId = targetAnchor,
                                             IsFailed = false,
                                             RetryCount = 0,
                                             ServiceId = ServiceEnvironment.Instance.ServiceId,
                                         };

            return pse;
        }

        private string GetWorkingObjectStringId(Connection connection, SystemEntry entry)
        {
            // Produces 'Name'(anchor)[connection name], with the anchor built from the
            // connection's UniqueIdAttributes.
            return string.Format("'{0}'({1})[{2}]",
                                 entry.Name,
                                 entry.CreateAnchor(connection.UniqueIdAttributes).ToString(),
                                 connection.Name);
        }
    }
}
