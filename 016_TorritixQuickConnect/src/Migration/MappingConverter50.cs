/*
 * Rebuilds one stored mapping between two connections by recomputing each side's object id. For
 * each side it finds the old connector space, fetches the old object by id and type, copies the
 * old SystemEntry into the unified model, and builds a new anchor id from the given anchor
 * attributes. The two sides are converted separately and joined only when both succeed. Each
 * failure is logged at debug level, and the first one is returned as a Left. Connector spaces are
 * cached per connection, and their manager is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using QC = JalneBex;
using TorritixQC = Torritix.QuickConnect;

namespace Torritix.QuickConnect.Migration {
    /// <summary>
    /// Converts 5.0 mappings stored in the old Quest assemblies. Each old SystemEntry is turned
    /// into the Torritix model before the anchor is built.
    /// </summary>
    internal class MappingConverter50 : IMappingConverter {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private QC.ConnectorSpace.IConnectorSpaceManager oldConnectorSpaceManager = null;
        /// <summary>
        /// Created once, on first access, from the provider given to the constructor, so no
        /// connector space manager exists until a mapping is converted.
        /// </summary>
        private QC.ConnectorSpace.IConnectorSpaceManager OldConnectorSpaceManager {
            get {
                if(oldConnectorSpaceManager == null) {
                    oldConnectorSpaceManager = new QC.ConnectorSpace.ConnectorSpaceManager(oldExecutionDbConnectionProvider);
                }
                return oldConnectorSpaceManager;
            }
        }

        /// <summary>
        /// Caches found connector spaces by connection id; a null lookup isn't cached, so a missing
        /// space is looked up again on every call.
        /// </summary>
        private Dictionary<Guid, QC.ConnectorSpace.IConnectorSpace> oldConnectorSpaces = new Dictionary<Guid, QC.ConnectorSpace.IConnectorSpace>();

        private QC.QcDbConnection.IQcDbConnectionProvider oldExecutionDbConnectionProvider;

        public MappingConverter50(QC.QcDbConnection.IQcDbConnectionProvider oldExecutionDbConnectionProvider) {
            this.oldExecutionDbConnectionProvider = oldExecutionDbConnectionProvider;
        }

        public Either<string, MappingStorage.MappingData> ConvertMappingData(ServiceModel.Internal.LinkedObjectTypesPair oldLinkedTypes, MappingStorage.MappingData oldMappingData, Dictionary<Guid, UnifiedConnectorModel.QcAttributeNameCollection> connectionAnchors) {
            var conn1Id = oldLinkedTypes.Connection1Id;
            var conn2Id = oldLinkedTypes.Connection2Id;

            // connectionAnchors must hold both connection ids, or its Dictionary indexer throws
            // KeyNotFoundException. Both sides are converted before they are combined, so the
            // second side's error is logged even when the first failed.
            var firstPart = ConvertObjectId(conn1Id, oldMappingData.Anchor[conn1Id],
                                            oldLinkedTypes.ObjectType[conn1Id], connectionAnchors[conn1Id]);
            var secondPart = ConvertObjectId(conn2Id, oldMappingData.Anchor[conn2Id],
                                             oldLinkedTypes.ObjectType[conn2Id], connectionAnchors[conn2Id]);

            // The first value is ignored when choosing the second step. The result is Right only
            // if both parts are Right; otherwise it carries the first part's error if the first
            // failed, else the second's.
            var mappingPair = firstPart.SelectMany(_ => secondPart,
                (f, s) => {
                    // Only MappingType is carried over; the anchors are replaced by the two new
                    // object ids.
                    var md = new TorritixQC.MappingStorage.MappingData{ MappingType = oldMappingData.MappingType };
                    md.Anchor[conn1Id] = f;
                    md.Anchor[conn2Id] = s;
                    return md;
            });

            firstPart.OnError(err => log.Debug("Can't make first part of MappingPair: {0}", err));
            secondPart.OnError(err => log.Debug("Can't make second part of MappingPair: {0}", err));
            return mappingPair;
        }

        private Either<string, Guid> ConvertObjectId(
            Guid connectionId, Guid oldObjectId,
            string objectType, TorritixQC.UnifiedConnectorModel.QcAttributeNameCollection anchorAttrs) {

            // Three steps, each ending the chain with its own message: the connector space must
            // exist, the object must be found, and building the anchor must not throw.
            var oldConnectorSpace = GetOldConnectorSpace(connectionId).ToCheckNullEither(
                string.Format("ConnectorSpace {0} was not found", connectionId));

            var oldSystemEntry = oldConnectorSpace.Bind(c => c.GetObject(oldObjectId, objectType).ToCheckNullEither(
                string.Format("Object was not found. ConnId={0}, Type={1}, ObjectId={2}", connectionId, objectType, oldObjectId)));

            // Exceptions from ConvertSystemEntry or CreateAnchor become a Left holding only the
            // exception message.
            var newObjectId = oldSystemEntry.Bind(se => EitherExtensions.ToCheckExceptionEither<string, Guid>(
                () => TorritixQC.UnifiedConnectorModel.AnchorBuilder.CreateAnchor(ConvertSystemEntry(se), anchorAttrs),
                ex => ex.Message));

            newObjectId.OnError(err => log.Debug("Can't make objectId: {0}", err));
            return newObjectId;
        }

        private QC.ConnectorSpace.IConnectorSpace GetOldConnectorSpace(Guid connectionId) {
            QC.ConnectorSpace.IConnectorSpace oldConnectorSpace = null;
            if(!oldConnectorSpaces.TryGetValue(connectionId, out oldConnectorSpace)) {
                oldConnectorSpace = OldConnectorSpaceManager.GetConnectorSpace(connectionId, false);
                if(oldConnectorSpace != null) {
                    oldConnectorSpaces[connectionId] = oldConnectorSpace;
                }
            }
            return oldConnectorSpace;
        }

        private TorritixQC.UnifiedConnectorModel.SystemEntry ConvertSystemEntry(QC.ConnectorModel.SystemEntry se) {
            var result = new TorritixQC.UnifiedConnectorModel.SystemEntry();
            result.Name = se.Name;
            result.ObjectType = se.ObjectType;
            result.ParentPath = se.ParentPath;
            // Attributes and object id attributes are merged into one list, so the object id parts
            // become ordinary attributes of the new entry; each old attribute object is passed
            // along with its converted type.
            foreach(var attr in se.Attributes.Concat(se.ObjectId)) {
                result.Attributes.Add(new TorritixQC.UnifiedConnectorModel.QcAttribute(attr.Name, ConvertAttributeType(attr.Type), attr));
            }

            return result;
        }

        /// <summary>
        /// The old object reference type becomes String. Any value not listed here becomes
        /// Unspecified.
        /// </summary>
        private TorritixQC.UnifiedConnectorModel.QcAttributeType ConvertAttributeType(QC.ConnectorModel.QcAttributeType attrType) {
            if(attrType == QC.ConnectorModel.QcAttributeType.Binary) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.Binary; }
            else if(attrType == QC.ConnectorModel.QcAttributeType.Boolean) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.Boolean; }
            else if(attrType == QC.ConnectorModel.QcAttributeType.DateTime) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.DateTime; }
            else if(attrType == QC.ConnectorModel.QcAttributeType.LargeInteger) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.LargeInteger; }
            else if(attrType == QC.ConnectorModel.QcAttributeType.Integer) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.Integer; }
            else if(attrType == QC.ConnectorModel.QcAttributeType.ObjectReference) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.String; }
            else if(attrType == QC.ConnectorModel.QcAttributeType.String) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.String; }
            else if(attrType == QC.ConnectorModel.QcAttributeType.Unspecified) { return TorritixQC.UnifiedConnectorModel.QcAttributeType.Unspecified; }

            return TorritixQC.UnifiedConnectorModel.QcAttributeType.Unspecified;
        }
    }
}
