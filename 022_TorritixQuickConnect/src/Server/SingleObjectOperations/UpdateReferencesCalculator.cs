/*
 * Computes which references on a target object's attribute to add and which to remove so they
 * follow the source object's references. It uses the mapping storage to translate anchors between
 * the two connections. Adding walks the source's loaded references and yields mapped target
 * objects that exist but are not yet referenced. Deleting walks the target's current references
 * and yields those to drop. The two share keepReferencesTo: add records each mapped target anchor
 * it finds and delete skips recorded anchors. Both are iterators, so the add result must be fully
 * enumerated before the delete result for delete to see those records.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
    public class UpdateReferencesCalculator : ReferencesCalculatorImplementation
    {
        public UpdateReferencesCalculator(LinkedConnectionsPair connectionsPairConfig,
            IMappingStorage mappingStorage, IConnectorSpace sourceConnectorSpace, IConnectorSpace targetConnectorSpace,
            Connection sourceConnection, Connection targetConnection)
            : base(connectionsPairConfig, mappingStorage, sourceConnectorSpace, targetConnectorSpace,
            sourceConnection, targetConnection)
        {
        }

        public override IEnumerable<SystemEntry> CalculateReferencesToAdd(SystemEntry sourceObject,
            string sourceAttrName, LoadedReferencesCache sourceLoadedRefAttrsCache, SystemEntry targetObject, 
            string targetAttrName, LoadedReferencesCache targetLoadedRefAttrsCache, ICollection<Guid> ignoredTypesPairIds, 
            ICollection<Guid> keepReferencesTo)
        {
            // Because this method uses yield, this and the other guards throw only when
            // enumeration starts, not when the method is called.
            if (sourceObject == null)
                throw new InvalidOperationException();

            // The anchor built from the connection's unique-id attributes keys the loaded
            // references cache; the attribute must already be loaded for this object or
            // enumeration throws.
            var sourceObjectAnchor = AnchorBuilder.CreateAnchor(sourceObject, sourceConnection.UniqueIdAttributes);
            IDictionary<Guid, SystemEntry> sourceReferences;
            if (!sourceLoadedRefAttrsCache.GetLoadedObjectReferencesCache(sourceObjectAnchor).LoadedReferences.TryGetValue(sourceAttrName,
                out sourceReferences))
                throw new InvalidOperationException();

            if (targetObject == null)
                throw new InvalidOperationException();

            var targetObjectAnchor = AnchorBuilder.CreateAnchor(targetObject, targetConnection.UniqueIdAttributes);
            IDictionary<Guid, SystemEntry> targetReferences;
            if (!targetLoadedRefAttrsCache.GetLoadedObjectReferencesCache(targetObjectAnchor).LoadedReferences.TryGetValue(targetAttrName,
                out targetReferences))
                throw new InvalidOperationException();

            // Keys of the loaded references dictionary are the anchors of the referenced source
            // objects.
            foreach (var sourceAnchor in sourceReferences.Keys)
            {
                // find all references in other systems for this anchor
                var allObjectMappingData = mappingStorage.GetMappingDataFor(sourceConnection.Id, sourceAnchor, ignoredTypesPairIds);

                foreach (var mappingData in allObjectMappingData)
                {
                    var targetAnchor = mappingData.Value.Anchor[targetConnection.Id];
                    // Skips anchors the caller already keeps and anchors recorded earlier in this
                    // enumeration, so each target anchor is yielded at most once per call.
                    if (keepReferencesTo.Contains(targetAnchor))
                        continue;

                    LinkedObjectTypesPair linkedTypesPair;
                    // mappingData.Key is a types pair id; mappings for type pairs outside this
                    // connection pair are ignored.
                    if (!connectionsPairConfig.LinkedObjectTypePairs.TryGetValue(mappingData.Key, out linkedTypesPair))
                        continue;

                    var sourceObjectType = linkedTypesPair.ObjectType[sourceConnection.Id];
                    var targetObjectType = linkedTypesPair.ObjectType[targetConnection.Id];

                    // only add a reference if this anchor still exists in the connector space
                    if (sourceConnectorSpace.GetObject(sourceAnchor, sourceObjectType) != null)
                    {
                        // we want to add a reference to (targetObjectType, targetAnchor)
                        var targetRefObject = targetConnectorSpace.GetObject(targetAnchor, targetObjectType);
                        if (targetRefObject != null)
                        {
                            // Recorded even when the target already holds the reference, so the
                            // delete pass will not remove it.
                            keepReferencesTo.Add(targetAnchor);
                            // Example: source references s1 and s2 map to t1 and t2, and the
                            // target already references t1. Both t1 and t2 are recorded as kept,
                            // and only the t2 object is yielded.
                            if (!targetReferences.ContainsKey(targetAnchor))
                            {
                                // add reference to target
                                yield return targetRefObject;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Target references to remove: kept anchors are skipped; the rest are either all offered
        /// (removeNotMappedObjects) or offered only when a mapping shows both mapped objects still
        /// exist.
        /// </summary>
        public override IEnumerable<SystemEntry> CalculateReferencesToDelete(SystemEntry targetObject,
            string targetAttrName, LoadedReferencesCache targetLoadedRefAttrsCache, ICollection<Guid> ignoredTypesPairIds,
            ICollection<string> ignoredTargetTypes, bool removeNotMappedObjects, ICollection<Guid> keepReferencesTo)
        {
            if (targetObject == null)
                throw new InvalidOperationException();

            var targetObjectAnchor = AnchorBuilder.CreateAnchor(targetObject, targetConnection.UniqueIdAttributes);
            IDictionary<Guid, SystemEntry> targetReferences;
            if (!targetLoadedRefAttrsCache.GetLoadedObjectReferencesCache(targetObjectAnchor).LoadedReferences.TryGetValue(targetAttrName,
                out targetReferences))
                throw new InvalidOperationException();

            foreach (var targetReference in targetReferences)
            {
                var targetAnchor = targetReference.Key;
                var targetRefObject = targetReference.Value;

                // examine each reference
                if (keepReferencesTo.Contains(targetAnchor))
                    continue;

                // In this mode the mapping storage is not consulted; every reference not kept is
                // yielded unless its object type is in ignoredTargetTypes.
                if (removeNotMappedObjects)
                {
                    if (!ignoredTargetTypes.Contains(targetRefObject.ObjectType))
                        yield return targetRefObject;
                    continue;
                }

                // find all references in other systems for this anchor
                var allObjectMappingData = mappingStorage.GetMappingDataFor(targetConnection.Id, targetAnchor, ignoredTypesPairIds);

                // Each mapping whose source and target objects both exist yields the reference
                // once, so a reference covered by several such mappings is yielded that many
                // times.
                foreach (var mappingData in allObjectMappingData)
                {
                    var sourceAnchor = mappingData.Value.Anchor[sourceConnection.Id];

                    LinkedObjectTypesPair linkedTypesPair;
                    if (!connectionsPairConfig.LinkedObjectTypePairs.TryGetValue(mappingData.Key, out linkedTypesPair))
                        continue;

                    var sourceObjectType = linkedTypesPair.ObjectType[sourceConnection.Id];
                    var targetObjectType = linkedTypesPair.ObjectType[targetConnection.Id];

                    // only delete a reference if the mapped objects exist in both connector spaces
                    if (sourceConnectorSpace.GetObject(sourceAnchor, sourceObjectType) != null &&
                        targetConnectorSpace.GetObject(targetAnchor, targetObjectType) != null)
                    {
                        // A reference with no matching mapping, or whose mapped objects are
                        // missing from either connector space, is never yielded and so stays on
                        // the target.
                        yield return targetRefObject;
                    }
                }
            }
        }
    }
}
