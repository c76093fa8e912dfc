/*
 * Abstract base for reference calculators that holds one connection pair's configuration, the
 * mapping storage, both connector spaces and both connections. It declares three virtual
 * calculations: references to replace, to add and to delete. Each returns an empty sequence unless
 * a subclass overrides it, so a subclass only implements the operations it needs and reads the
 * protected fields.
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
    public abstract class ReferencesCalculatorImplementation
    {
        /// <summary>
        /// Every field is readonly and set only by the constructor, so a calculator stays bound to
        /// one connection pair for its whole life.
        /// </summary>
        protected readonly LinkedConnectionsPair connectionsPairConfig;

        protected readonly IMappingStorage mappingStorage;

        protected readonly IConnectorSpace sourceConnectorSpace;

        protected readonly IConnectorSpace targetConnectorSpace;

        protected readonly Connection sourceConnection;

        protected readonly Connection targetConnection;

        /// <summary>
        /// Arguments are stored as given, without null checks; a null only shows when a subclass
        /// method uses that field.
        /// </summary>
        public ReferencesCalculatorImplementation(LinkedConnectionsPair connectionsPairConfig,
            IMappingStorage mappingStorage, IConnectorSpace sourceConnectorSpace, IConnectorSpace targetConnectorSpace,
            Connection sourceConnection, Connection targetConnection)
        {
            this.connectionsPairConfig = connectionsPairConfig;
            this.mappingStorage = mappingStorage;
            this.sourceConnectorSpace = sourceConnectorSpace;
            this.targetConnectorSpace = targetConnectorSpace;
            this.sourceConnection = sourceConnection;
            this.targetConnection = targetConnection;
        }

        /// <summary>
        /// Neither UpdateReferencesCalculator nor DeprovisionReferencesCalculator overrides this,
        /// so for both it always yields nothing.
        /// </summary>
        public virtual IEnumerable<SystemEntry> CalculateReferencesToReplace(SystemEntry sourceObject,
            string sourceAttrName, LoadedReferencesCache sourceLoadedRefAttrsCache, SystemEntry targetObject,
            string targetAttrName, LoadedReferencesCache targetLoadedRefAttrsCache, ICollection<Guid> ignoredTypesPairIds,
            ICollection<Guid> keepReferencesTo)
        {
            return EmptyArray<SystemEntry>.Instance;
        }

        public virtual IEnumerable<SystemEntry> CalculateReferencesToAdd(SystemEntry sourceObject,
            string sourceAttrName, LoadedReferencesCache sourceLoadedRefAttrsCache, SystemEntry targetObject,
            string targetAttrName, LoadedReferencesCache targetLoadedRefAttrsCache, ICollection<Guid> ignoredTypesPairIds,
            ICollection<Guid> keepReferencesTo)
        {
            return EmptyArray<SystemEntry>.Instance;
        }

        /// <summary>
        /// Takes no source object: deletion is judged from the target's current references, with
        /// ignoredTargetTypes and removeNotMappedObjects controlling which are offered.
        /// </summary>
        public virtual IEnumerable<SystemEntry> CalculateReferencesToDelete(SystemEntry targetObject,
            string targetAttrName, LoadedReferencesCache targetLoadedRefAttrsCache, ICollection<Guid> ignoredTypesPairIds,
            ICollection<string> ignoredTargetTypes, bool removeNotMappedObjects, ICollection<Guid> keepReferencesTo)
        {
            return EmptyArray<SystemEntry>.Instance;
        }
    }
}
