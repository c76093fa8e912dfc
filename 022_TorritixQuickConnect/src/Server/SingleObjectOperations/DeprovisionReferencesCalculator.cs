/*
 * Reference calculator for deprovisioning that behaves like the update calculator except when
 * adding references. A null source object yields an empty set there instead of reaching the base
 * method's InvalidOperationException. Deletion is inherited unchanged.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
    public class DeprovisionReferencesCalculator : UpdateReferencesCalculator
    {
        public DeprovisionReferencesCalculator(LinkedConnectionsPair connectionsPairConfig, 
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
            // This check runs at call time, because this override is not an iterator. The base
            // method's own checks only run once its result is enumerated.
            if (sourceObject == null)
                return EmptyArray<SystemEntry>.Instance;

            return base.CalculateReferencesToAdd(sourceObject, sourceAttrName, sourceLoadedRefAttrsCache,
                targetObject, targetAttrName, targetLoadedRefAttrsCache, ignoredTypesPairIds, keepReferencesTo);
        }
    }
}
