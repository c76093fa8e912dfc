/*
 * Rebuilds one stored mapping between two connections by recomputing each side's object id, using
 * the connector space and model types of the Torritix.QuickConnect namespaces. Each side's entry
 * comes from its connector space and goes straight to AnchorBuilder, with no model conversion. The
 * sides are converted separately and joined only when both succeed; failures are logged at debug
 * level and returned as a Left. Connector spaces that are found are cached per connection, and the
 * manager behind them is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using System.Linq.Expressions;
using System.Security;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.QcDbConnection;

namespace Torritix.QuickConnect.Migration {
    internal class MappingConverter51 : IMappingConverter {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private IConnectorSpaceManager oldConnectorSpaceManager = null;
        /// <summary>
        /// Built once, on first access, from the provider passed to the constructor.
        /// </summary>
        private IConnectorSpaceManager OldConnectorSpaceManager {
            get {
                if(oldConnectorSpaceManager == null) {
                    oldConnectorSpaceManager = new ConnectorSpaceManager(oldExecutionDbConnectionProvider);
                }
                return oldConnectorSpaceManager;
            }
        }

        /// <summary>
        /// Only non-null connector spaces are stored, so a missing one is queried again each time
        /// it is asked for.
        /// </summary>
        private Dictionary<Guid, IConnectorSpace> oldConnectorSpaces = new Dictionary<Guid, IConnectorSpace>();

        private IQcDbConnectionProvider oldExecutionDbConnectionProvider;

        public MappingConverter51(IQcDbConnectionProvider oldExecutionDbConnectionProvider)
        {
            this.oldExecutionDbConnectionProvider = oldExecutionDbConnectionProvider;
        }

        public Either<string, MappingData> ConvertMappingData(LinkedObjectTypesPair oldLinkedTypes, MappingData oldMappingData, Dictionary<Guid, QcAttributeNameCollection> connectionAnchors) {
            var conn1Id = oldLinkedTypes.Connection1Id;
            var conn2Id = oldLinkedTypes.Connection2Id;

            // Both sides are computed up front so that each one's failure gets its own log line;
            // connectionAnchors must contain both ids, or its indexer throws.
            var firstPart = ConvertObjectId(conn1Id, oldMappingData.Anchor[conn1Id],
                                            oldLinkedTypes.ObjectType[conn1Id], connectionAnchors[conn1Id]);
            var secondPart = ConvertObjectId(conn2Id, oldMappingData.Anchor[conn2Id],
                                             oldLinkedTypes.ObjectType[conn2Id], connectionAnchors[conn2Id]);

            // Right only when both parts are Right; otherwise the first part's error wins over the
            // second's.
            var mappingPair = firstPart.SelectMany(_ => secondPart,
                (f, s) => {
                    // The new mapping keeps only the old MappingType, with its anchors set to the
                    // two rebuilt ids.
                    var md = new MappingData{ MappingType = oldMappingData.MappingType };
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
            string objectType, QcAttributeNameCollection anchorAttrs) {

            var oldConnectorSpace = GetOldConnectorSpace(connectionId).ToCheckNullEither(
                string.Format("ConnectorSpace {0} was not found", connectionId));

            // Runs only if the connector space was found; a null object becomes a Left naming the
            // connection, type and id.
            var oldSystemEntry = oldConnectorSpace.Bind(c => c.GetObject(oldObjectId, objectType).ToCheckNullEither(
                string.Format("Object was not found. ConnId={0}, Type={1}, ObjectId={2}", connectionId, objectType, oldObjectId)));

            // The entry is passed to AnchorBuilder as is; any exception it throws is reduced to
            // its message.
            var newObjectId = oldSystemEntry.Bind(se => EitherExtensions.ToCheckExceptionEither<string, Guid>(
                () => AnchorBuilder.CreateAnchor(se, anchorAttrs),
                ex => ex.Message));

            newObjectId.OnError(err => log.Debug("Can't make objectId: {0}", err));
            return newObjectId;
        }

        private IConnectorSpace GetOldConnectorSpace(Guid connectionId) {
            IConnectorSpace oldConnectorSpace = null;
            if(!oldConnectorSpaces.TryGetValue(connectionId, out oldConnectorSpace)) {
                oldConnectorSpace = OldConnectorSpaceManager.GetConnectorSpace(connectionId, false);
                if(oldConnectorSpace != null) {
                    oldConnectorSpaces[connectionId] = oldConnectorSpace;
                }
            }
            return oldConnectorSpace;
        }
    }
}
