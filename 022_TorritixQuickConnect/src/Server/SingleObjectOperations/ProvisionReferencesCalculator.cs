using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
	/// <summary>
	/// Provisioning strategy: each target reference comes from a source reference whose mapping
	/// points at a target object that still exists, and each one it returns is recorded in the keep
	/// set.
	/// </summary>
	public class ProvisionReferencesCalculator : ReferencesCalculatorImplementation
	{
		public ProvisionReferencesCalculator(LinkedConnectionsPair connectionsPairConfig,
			IMappingStorage mappingStorage,
			IConnectorSpace sourceConnectorSpace,
			IConnectorSpace targetConnectorSpace,
			Connection sourceConnection,
			Connection targetConnection)
			: base(connectionsPairConfig, mappingStorage, sourceConnectorSpace, targetConnectorSpace, sourceConnection, targetConnection)
		{
		}

		/// <summary>
		/// Gets the target connector space objects mapped on the objects referenced by the source object attribute.
		/// </summary>
		/// <param name="sourceObject">The source connector space <see cref="SystemEntry"/> object.</param>
		/// <param name="sourceAttrName">Name of the source reference attribute.</param>
		/// <param name="sourceLoadedRefAttrsCache">The source object <see cref="LoadedReferencesCache"/> object.</param>
		/// <param name="targetObject">The target connector space <see cref="SystemEntry"/> object.</param>
		/// <param name="targetAttrName">Name of the target reference attribute.</param>
		/// <param name="targetLoadedRefAttrsCache">The target object <see cref="LoadedReferencesCache"/> object.</param>
		/// <param name="ignoredTypesPairIds">The collection of IDs of management agent type pairs that are ignored in the current operation.</param>
		/// <param name="keepReferencesTo">The collection of references to keep on target object regardles to their presence on source object.</param>
		/// <returns>An enumerable collection of <see cref="SystemEntry"/> objects representing target references that need to be set.</returns>
		public override IEnumerable<SystemEntry> CalculateReferencesToReplace(SystemEntry sourceObject,
		                                                                      String sourceAttrName,
		                                                                      LoadedReferencesCache sourceLoadedRefAttrsCache,
		                                                                      SystemEntry targetObject,
		                                                                      String targetAttrName,
		                                                                      LoadedReferencesCache targetLoadedRefAttrsCache,
		                                                                      ICollection<Guid> ignoredTypesPairIds,
		                                                                      ICollection<Guid> keepReferencesTo)
		{
			// The source object is required because its anchor selects the loaded references to
			// translate.
			if (sourceObject == null)
			{
				throw new InvalidOperationException();
			}

			Guid sourceObjectAnchor = AnchorBuilder.CreateAnchor(sourceObject, sourceConnection.UniqueIdAttributes);
			IDictionary<Guid, SystemEntry> sourceReferences;
			// The source references must already be loaded for this attribute; a missing entry is
			// treated as a broken precondition rather than an empty attribute.
			if (!sourceLoadedRefAttrsCache.GetLoadedObjectReferencesCache(sourceObjectAnchor).LoadedReferences.TryGetValue(sourceAttrName, out sourceReferences))
			{
				throw new InvalidOperationException();
			}

			foreach (Guid sourceAnchor in sourceReferences.Keys)
			{
				// One source object can be mapped through several linked type pairs, so one source
				// reference may yield several target references.
				var allObjectMappingData = mappingStorage.GetMappingDataFor(sourceConnection.Id, sourceAnchor, ignoredTypesPairIds);

				foreach (var mappingData in allObjectMappingData)
				{
					var targetAnchor = mappingData.Value.Anchor[targetConnection.Id];
					// A target already in the keep set is skipped, so the same target is never
					// yielded twice, whether the earlier hit came from this attribute or from the
					// caller.
					if (keepReferencesTo.Contains(targetAnchor))
					{
						continue;
					}

					LinkedObjectTypesPair linkedTypesPair;
					// Mappings whose type pair is no longer configured for this connection pair
					// are skipped without error.
					if (connectionsPairConfig.LinkedObjectTypePairs.TryGetValue(mappingData.Key, out linkedTypesPair))
					{
						string sourceObjectType = linkedTypesPair.ObjectType[sourceConnection.Id];
						string targetObjectType = linkedTypesPair.ObjectType[targetConnection.Id];
						// A mapping is used only if the referenced source object still exists
						// under the paired source type, so mappings left by deleted source objects
						// produce nothing.
						if (sourceConnectorSpace.GetObject(sourceAnchor, sourceObjectType) == null)
						{
							continue;
						}

						SystemEntry targetRefObject = targetConnectorSpace.GetObject(targetAnchor, targetObjectType);
						if (targetRefObject != null)
						{
							// Recording the anchor before yielding lets the later add and delete
							// steps, which share this set, leave this reference alone even if the
							// caller stops enumerating after the first item.
							keepReferencesTo.Add(targetAnchor);
							yield return targetRefObject;
						}
					}
				}
			}
		}
	}
}
