/*
 * Supplies operation calculators with reference and parent data for one source object and its
 * target counterpart, and creates SingleObjectOperation instances. Reads go through two
 * LoadedReferencesCache instances, one for each side. Each reference attribute or parent is
 * fetched from its connector at most once per object anchor, and later calls reuse it. The
 * reference value methods first make sure both sides' attributes are loaded. They then pass both
 * caches to the forward ReferencesCalculator, or to the back-sync calculator with source and
 * target swapped. Because the caches belong to the instance, one helper shares loaded data across
 * all calls made on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
    public class SingleObjectOperationCalculatorHelper : IOperationCalculatorHelper
    {
        private readonly ConnectionContext sourceConnectionContext;
        private readonly ConnectionContext targetConnectionContext;
        private readonly ReferencesCalculator referencesCalculator;
        private readonly ReferencesCalculator backSyncReferencesCalculator;
        private readonly IMergeStorage mergeStorage;
        /// <summary>
        /// Source-side cache. It is filled lazily from the source connector and lives as long as
        /// this helper.
        /// </summary>
        private readonly LoadedReferencesCache sourceLoadedReferences = new LoadedReferencesCache();
        /// <summary>
        /// Target-side cache. It is filled lazily from the target connector and lives as long as
        /// this helper.
        /// </summary>
        private readonly LoadedReferencesCache targetLoadedReferences = new LoadedReferencesCache();

        public SingleObjectOperationCalculatorHelper(ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, ReferencesCalculator referencesCalculator, ReferencesCalculator backSyncReferencesCalculator, IMergeStorage mergeStorage)
        {
            this.sourceConnectionContext = sourceConnectionContext;
            this.targetConnectionContext = targetConnectionContext;
            this.referencesCalculator = referencesCalculator;
            this.backSyncReferencesCalculator = backSyncReferencesCalculator;
            this.mergeStorage = mergeStorage;
        }

        /// <summary>
        /// Looks up the target objects mapped on the source object's parent path, using the source
        /// connection's unique-id attributes, and takes the first one. It returns null for a null
        /// source or when no target is mapped.
        /// </summary>
        public string GetMappingBasedTargetParentPath(SystemEntry sourceObject)
        {
            if (sourceObject != null)
            {
                var parentObject = referencesCalculator.GetTargetObjectsMappedOn(sourceObject.ParentPath, sourceConnectionContext.Connection.UniqueIdAttributes).FirstOrDefault();
                if (parentObject != null)
                    return parentObject.Path;
            }
            return null;
        }

        public IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(SystemEntry sourceObject, string sourceAttrName, QcAttributeNameCollection sourceAttrsToLoad, SystemEntry targetObject, string targetAttrName, QcAttributeNameCollection targetAttrsToLoad, OperationType opType, ReferencesSyncOptions options, bool backSync)
        {
            // Loading happens before the calculator call, so the calculator can read both
            // attributes from the caches instead of querying the connectors.
            EnsureReferenceAttributesLoaded(sourceObject, sourceAttrName, sourceAttrsToLoad, targetObject, targetAttrName, targetAttrsToLoad);

            // In back-sync mode the target takes the role of the origin side. The target object,
            // attribute and cache come first, and the source ones follow.
            if (backSync)
            {
                return backSyncReferencesCalculator.GetSingleValuedRefAttrOperationValue(targetObject, targetAttrName, targetLoadedReferences, sourceObject, sourceAttrName, sourceLoadedReferences, opType, options);
            }
            return referencesCalculator.GetSingleValuedRefAttrOperationValue(sourceObject, sourceAttrName, sourceLoadedReferences, targetObject, targetAttrName, targetLoadedReferences, opType, options);
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(SystemEntry sourceObject, string sourceAttrName, QcAttributeNameCollection sourceAttrsToLoad, SystemEntry targetObject, string targetAttrName, QcAttributeNameCollection targetAttrsToLoad, OperationType opType, ReferencesSyncOptions options, bool backSync)
        {
            EnsureReferenceAttributesLoaded(sourceObject, sourceAttrName, sourceAttrsToLoad, targetObject, targetAttrName, targetAttrsToLoad);

            if(backSync)
            {
                return backSyncReferencesCalculator.GetReferenceOperationValues(targetObject, targetAttrName, targetLoadedReferences, sourceObject, sourceAttrName, sourceLoadedReferences, opType, options);
            }
            return referencesCalculator.GetReferenceOperationValues(sourceObject, sourceAttrName, sourceLoadedReferences, targetObject, targetAttrName, targetLoadedReferences, opType, options);
        }

        /// <summary>
        /// Either loads the attribute through the source connector or reuses the cached result,
        /// then returns the referenced entries. A null root returns an empty sequence without
        /// touching the cache.
        /// </summary>
        public IEnumerable<SystemEntry> GetSourceReferenceAttributeValues(SystemEntry rootObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            if (rootObject != null)
            {
                var uniqueIdAttrs = sourceConnectionContext.Connection.UniqueIdAttributes;
                var loadedRefAttrsCache = sourceLoadedReferences.GetLoadedObjectReferencesCache(AnchorBuilder.CreateAnchor(rootObject, uniqueIdAttrs));
                var connector = sourceConnectionContext.Connector;
                EnsureReferenceAttributeLoaded(rootObject, attributeName, attributesToLoad, uniqueIdAttrs, loadedRefAttrsCache, connector);
                // The indexer cannot miss here, because EnsureReferenceAttributeLoaded has just
                // stored this attribute name for a non-null root.
                return loadedRefAttrsCache.LoadedReferences[attributeName].Values;
            }
            return EmptyArray<SystemEntry>.Instance;
        }

        /// <summary>
        /// Mirrors GetSourceReferenceAttributeValues, but uses the target connection's unique-id
        /// attributes, the target connector and the target cache.
        /// </summary>
        public IEnumerable<SystemEntry> GetTargetReferenceAttributeValues(SystemEntry rootObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            if (rootObject != null)
            {
                var uniqueIdAttrs = targetConnectionContext.Connection.UniqueIdAttributes;
                var loadedRefAttrsCache = targetLoadedReferences.GetLoadedObjectReferencesCache(AnchorBuilder.CreateAnchor(rootObject, uniqueIdAttrs));
                var connector = targetConnectionContext.Connector;
                EnsureReferenceAttributeLoaded(rootObject, attributeName, attributesToLoad, uniqueIdAttrs, loadedRefAttrsCache, connector);
                return loadedRefAttrsCache.LoadedReferences[attributeName].Values;
            }
            return EmptyArray<SystemEntry>.Instance;
        }

        /// <summary>
        /// The per-object cache is fetched by anchor before GetParent checks for null, so the
        /// anchor is built from rootObject as given.
        /// </summary>
        public SystemEntry GetSourceObjectParent(SystemEntry rootObject, QcAttributeNameCollection attributesToLoad, string preferredObjectType)
        {
            var uniqueIdAttrs = sourceConnectionContext.Connection.UniqueIdAttributes;
            var loadedRefAttrsCache = sourceLoadedReferences.GetLoadedObjectReferencesCache(AnchorBuilder.CreateAnchor(rootObject, uniqueIdAttrs));
            var connector = sourceConnectionContext.Connector;
            return GetParent(rootObject, attributesToLoad, preferredObjectType, loadedRefAttrsCache, connector);
        }

        public SystemEntry GetTargetObjectParent(SystemEntry rootObject, QcAttributeNameCollection attributesToLoad, string preferredObjectType)
        {
            var uniqueIdAttrs = targetConnectionContext.Connection.UniqueIdAttributes;
            var loadedRefAttrsCache = targetLoadedReferences.GetLoadedObjectReferencesCache(AnchorBuilder.CreateAnchor(rootObject, uniqueIdAttrs));
            var connector = targetConnectionContext.Connector;
            return GetParent(rootObject, attributesToLoad, preferredObjectType, loadedRefAttrsCache, connector);
        }

        /// <summary>
        /// Stamps the new operation with both connection ids alongside the objects, requests and
        /// operation type.
        /// </summary>
        public IOperation CreateOperation(SystemEntry sourceObject, SystemEntry targetObject, Request request, Request backSyncRequest, OperationType opType)
        {
            return new SingleObjectOperation {SourceConnectionId = sourceConnectionContext.Connection.Id, TargetConnectionId = targetConnectionContext.Connection.Id, SourceObject = sourceObject, TargetObject = targetObject, OperationRequest = request, BackSyncRequest = backSyncRequest, Type = opType};
        }

        public IMergeStorage MergeStorage
        {
            get { return mergeStorage; }
        }

        /// <summary>
        /// Returns the cached parent if there is one. Otherwise it reimports an entry built from
        /// the root's ParentPath and the preferred object type. Once a parent is cached, later
        /// calls return it even if they pass different attributes or a different preferred type.
        /// </summary>
        private static SystemEntry GetParent(SystemEntry rootObject, QcAttributeNameCollection attributesToLoad, string preferredObjectType, LoadedObjectReferencesCache loadedRefAttrsCache, IQcConnectorConnection connector)
        {
            if (rootObject != null)
            {
                var parent = loadedRefAttrsCache.Parent;
                if (parent != null)
                    return parent;
                var parentObj = new SystemEntry {Path = rootObject.ParentPath, ObjectType = preferredObjectType};
                parentObj = connector.ReimportObject(parentObj, attributesToLoad);
                // Only a non-null result is cached. When the reimport returns null, the next call
                // tries the reimport again.
                if (parentObj != null)
                {
                    loadedRefAttrsCache.Parent = parentObj;
                    return parentObj;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches an attribute only when its name is not yet cached for this object, so each
        /// attribute reaches the connector at most once per anchor.
        /// </summary>
        private static void EnsureReferenceAttributeLoaded(SystemEntry rootObject, string attributeName, QcAttributeNameCollection attrsToLoad, QcAttributeNameCollection uniqueIdAttrs, LoadedObjectReferencesCache loadedRefAttrsCache, IQcConnectorConnection connector)
        {
            if (rootObject != null && !loadedRefAttrsCache.LoadedReferences.ContainsKey(attributeName))
            {
                // Keys the referenced entries by their anchors, built with the same unique-id
                // attributes. ToDictionary throws if two returned entries produce the same anchor.
                loadedRefAttrsCache.LoadedReferences[attributeName] = connector.GetObjectReferenceAttributeValues(rootObject, attributeName, attrsToLoad).ToDictionary(se => AnchorBuilder.CreateAnchor(se, uniqueIdAttrs));
            }
        }

        /// <summary>
        /// Each side is loaded only when its object is non-null, so a missing target, for example
        /// when creating an object, still loads the source side.
        /// </summary>
        private void EnsureReferenceAttributesLoaded(SystemEntry sourceObject, string sourceAttrName, QcAttributeNameCollection sourceAttrsToLoad, SystemEntry targetObject, string targetAttrName, QcAttributeNameCollection targetAttrsToLoad)
        {
            if (sourceObject != null)
            {
                var uniqueIdAttrs = sourceConnectionContext.Connection.UniqueIdAttributes;
                var loadedRefAttrsCache = sourceLoadedReferences.GetLoadedObjectReferencesCache(AnchorBuilder.CreateAnchor(sourceObject, uniqueIdAttrs));
                var connector = sourceConnectionContext.Connector;
                EnsureReferenceAttributeLoaded(sourceObject, sourceAttrName, sourceAttrsToLoad, uniqueIdAttrs, loadedRefAttrsCache, connector);
            }
            if (targetObject != null)
            {
                var uniqueIdAttrs = targetConnectionContext.Connection.UniqueIdAttributes;
                var loadedRefAttrsCache = targetLoadedReferences.GetLoadedObjectReferencesCache(AnchorBuilder.CreateAnchor(targetObject, uniqueIdAttrs));
                var connector = targetConnectionContext.Connector;
                EnsureReferenceAttributeLoaded(targetObject, targetAttrName, targetAttrsToLoad, uniqueIdAttrs, loadedRefAttrsCache, connector);
            }
        }
    }
}
