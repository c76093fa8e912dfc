using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
	/// <summary>
	/// Represents the logic that calculates operation values for reference attributes.
	/// </summary>
	public class ReferencesCalculator
	{
		/// <summary>
		/// Source objects are located by their path property, with a filter built on this
		/// descriptor.
		/// </summary>
		private static readonly QcPropertyDescriptor pathDescriptor = new QcPropertyPropertyDescriptor("Path");
		private readonly LinkedConnectionsPair connectionsPairConfig;
		private readonly IMappingStorage mappingStorage;
		private readonly IConnectorSpace sourceConnectorSpace;
		private readonly IConnectorSpace targetConnectorSpace;
		private readonly Connection sourceConnection;
		private readonly Connection targetConnection;
		/// <summary>
		/// One strategy per operation type; all three share the same connection pair, storage and
		/// connector spaces.
		/// </summary>
		private readonly Dictionary<OperationType, ReferencesCalculatorImplementation> implementations;

		public ReferencesCalculator(LinkedConnectionsPair connectionsPairConfig,
			IMappingStorage mappingStorage,
			IConnectorSpace sourceConnectorSpace,
			IConnectorSpace targetConnectorSpace,
			Connection sourceConnection,
			Connection targetConnection)
		{
			this.connectionsPairConfig = connectionsPairConfig;
			this.mappingStorage = mappingStorage;
			this.sourceConnectorSpace = sourceConnectorSpace;
			this.targetConnectorSpace = targetConnectorSpace;
			this.sourceConnection = sourceConnection;
			this.targetConnection = targetConnection;

			// Capacity 3 matches the three operation types registered below; any other type makes
			// GetImplementation throw.
			implementations = new Dictionary<OperationType, ReferencesCalculatorImplementation>(3);
			implementations[OperationType.Provisioning] = new ProvisionReferencesCalculator(connectionsPairConfig, mappingStorage, sourceConnectorSpace, targetConnectorSpace, sourceConnection, targetConnection);
			implementations[OperationType.Updating] = new UpdateReferencesCalculator(connectionsPairConfig, mappingStorage, sourceConnectorSpace, targetConnectorSpace, sourceConnection, targetConnection);
			implementations[OperationType.Deprovisioning] = new DeprovisionReferencesCalculator(connectionsPairConfig, mappingStorage, sourceConnectorSpace, targetConnectorSpace, sourceConnection, targetConnection);
		}

		/// <summary>
		/// 	Gets an enumerable collection of <see cref="SystemEntry"/> objects from the target connector space 
		/// 	mapped to <see cref="SystemEntry"/> objects determined by <paramref name="sourceObjectPath"/>
		/// 	from the source connector space.
		/// </summary>
		/// <param name="sourceObjectPath">The path to the source object.</param>
		/// <param name="uniqueIdAttributes">The identification NameCollection of the object.</param>
		/// <returns>An enumerable collection of <see cref="SystemEntry"/> objects from the target connector space 
		/// 	mapped to the <see cref="SystemEntry"/> object from the source connector space determined by 
		/// 	<paramref name="sourceObjectPath"/> .</returns>
		public IEnumerable<SystemEntry> GetTargetObjectsMappedOn(string sourceObjectPath, QcAttributeNameCollection uniqueIdAttributes)
		{
			var filter = new[] { new PropertyFilter(pathDescriptor, sourceObjectPath) };
			// Asks for at most one match; if paths are duplicated, the first returned object is
			// used.
			SystemEntry sourceObject = sourceConnectorSpace.GetObjects(filter, 1).FirstOrDefault();

			if (sourceObject != null)
			{
				Guid sourceObjectAnchor = AnchorBuilder.CreateAnchor(sourceObject, uniqueIdAttributes);
				// No ignored type pairs are passed here, so every mapping of the source object is
				// considered.
				var mappingsData = mappingStorage.GetMappingDataFor(sourceConnectorSpace.ConnectionId, sourceObjectAnchor);

				foreach (var mappingData in mappingsData)
				{
					Guid targetAnchor = mappingData.Value.Anchor[targetConnectorSpace.ConnectionId];
					LinkedObjectTypesPair linkedTypesPair;
					// Mappings whose type pair is missing from the configuration are skipped, and
					// so are targets that no longer exist in the target space.
					if (connectionsPairConfig.LinkedObjectTypePairs.TryGetValue(mappingData.Key, out linkedTypesPair))
					{
						string targetObjectType = linkedTypesPair.ObjectType[targetConnectorSpace.ConnectionId];
						var targetObject = targetConnectorSpace.GetObject(targetAnchor, targetObjectType);

						if (targetObject != null)
						{
							yield return targetObject;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the operation value for a replace, add or delete operation, according to the operation type.
		/// </summary>
		/// <remarks>
		/// The operation is determined by the first applicable operation in this order: replace, add and delete
		/// </remarks>
		/// <param name="sourceObject">The source connector space <see cref="SystemEntry"/> object.</param>
		/// <param name="sourceAttrName">Name of the source reference attribute.</param>
		/// <param name="sourceLoadedRefAttrsCache">The source object <see cref="LoadedReferencesCache"/> object.</param>
		/// <param name="targetObject">The target connector space <see cref="SystemEntry"/> object.</param>
		/// <param name="targetAttrName">Name of the target reference attribute.</param>
		/// <param name="targetLoadedRefAttrsCache">The target object <see cref="LoadedReferencesCache"/> object.</param>
		/// <param name="opType">The <see cref="OperationType"/> that determines the method for calculating the operation value.</param>
		/// <param name="options">The <see cref="ReferencesSyncOptions"/> object containing logic options.</param>
		/// <returns>An <see cref="IRefAttributeOperationValue"/> object corresponding to the replace, add or delete operation.</returns>
		public IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(SystemEntry sourceObject,
		                                                                        String sourceAttrName,
		                                                                        LoadedReferencesCache sourceLoadedRefAttrsCache,
		                                                                        SystemEntry targetObject,
		                                                                        String targetAttrName,
		                                                                        LoadedReferencesCache targetLoadedRefAttrsCache,
		                                                                        OperationType opType,
		                                                                        ReferencesSyncOptions options)
		{
			// One keep set is shared by the replace, add and delete steps, so a reference chosen
			// by an earlier step is never deleted by a later one.
			ICollection<Guid> ignoredTypesPairIds = GetIgnoredTypesPairIds(options);
			var keepReferencesTo = new HashSet<Guid>();

			ReferencesCalculatorImplementation impl = GetImplementation(opType);

			// first try Replace
			SystemEntry refValue = impl.CalculateReferencesToReplace(sourceObject,
			                                                         sourceAttrName,
			                                                         sourceLoadedRefAttrsCache,
			                                                         targetObject,
			                                                         targetAttrName,
			                                                         targetLoadedRefAttrsCache,
			                                                         ignoredTypesPairIds,
			                                                         keepReferencesTo).FirstOrDefault();
			if (refValue != null)
			{
				RefAttributeOperationValue op = CreateRefAttrOperationValue(refValue, QcAttributeOperation.Replace);
				op.ReplacedValueSystemEntry = GetTargetReferencedEntry(targetObject, targetAttrName, targetLoadedRefAttrsCache);
				return op;
			}

			// try Add
			refValue = impl.CalculateReferencesToAdd(sourceObject,
			                                         sourceAttrName,
			                                         sourceLoadedRefAttrsCache,
			                                         targetObject,
			                                         targetAttrName,
			                                         targetLoadedRefAttrsCache,
			                                         ignoredTypesPairIds,
			                                         keepReferencesTo).FirstOrDefault();

			if (refValue != null)
			{
				// A value found by the add step is still issued as Replace, because setting a
				// single-valued attribute overwrites whatever it holds.
				RefAttributeOperationValue op = CreateRefAttrOperationValue(refValue, QcAttributeOperation.Replace);
				op.ReplacedValueSystemEntry = GetTargetReferencedEntry(targetObject, targetAttrName, targetLoadedRefAttrsCache);
				return op;
			}

			// try Delete
			bool removeNotMapped = options.NotMappedAction == NotMappedReferencesAction.Remove;
			// With target filtering disabled, an empty list is passed, so no target type is exempt
			// from deletion.
			ICollection<string> ignoredTargetTypes = options.IgnoredTargetTypesEnabled ? options.IgnoredTargetTypes : EmptyArray<string>.Instance;
			refValue = impl.CalculateReferencesToDelete(targetObject,
			                                            targetAttrName,
			                                            targetLoadedRefAttrsCache,
			                                            ignoredTypesPairIds,
			                                            ignoredTargetTypes,
			                                            removeNotMapped,
			                                            keepReferencesTo).FirstOrDefault();

			if (refValue != null)
			{
				RefAttributeOperationValue op = CreateRefAttrOperationValue(refValue, QcAttributeOperation.Delete);
				// The current value is captured so the caller can tell which reference the
				// operation removes or overwrites.
				op.ReplacedValueSystemEntry = GetTargetReferencedEntry(targetObject, targetAttrName, targetLoadedRefAttrsCache);
				return op;
			}

			// Null means the attribute needs no change.
			return null;
		}

		/// <summary>
		/// Gets an enumerable collection of operation values for multivalued references.
		/// </summary>
		/// <param name="sourceObject">The source connector space <see cref="SystemEntry"/> object.</param>
		/// <param name="sourceAttrName">Name of the source reference attribute.</param>
		/// <param name="sourceLoadedRefAttrsCache">The source object <see cref="LoadedReferencesCache"/> object.</param>
		/// <param name="targetObject">The target connector space <see cref="SystemEntry"/> object.</param>
		/// <param name="targetAttrName">Name of the target reference attribute.</param>
		/// <param name="targetLoadedRefAttrsCache">The target object <see cref="LoadedReferencesCache"/> object.</param>
		/// <param name="opType">The <see cref="OperationType"/> that determines the method for calculating the operation values.</param>
		/// <param name="options">The <see cref="ReferencesSyncOptions"/> object containing logic options.</param>
		/// <returns>An enumerable collection of <see cref="IRefAttributeOperationValue"/> objects corresponding to the complex operation.</returns>
		public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(SystemEntry sourceObject,
		                                                                            String sourceAttrName,
		                                                                            LoadedReferencesCache sourceLoadedRefAttrsCache,
		                                                                            SystemEntry targetObject,
		                                                                            String targetAttrName,
		                                                                            LoadedReferencesCache targetLoadedRefAttrsCache,
		                                                                            OperationType opType,
		                                                                            ReferencesSyncOptions options)
		{
			// Multivalued attributes get every value from all three steps. The sequence is lazy,
			// so each step runs only when the caller enumerates that far, and a later step sees
			// the keep set as filled by the earlier ones.
			var ignoredTypesPairIds = GetIgnoredTypesPairIds(options);
			var keepReferencesTo = new HashSet<Guid>();

			ReferencesCalculatorImplementation impl = GetImplementation(opType);

			foreach (SystemEntry refValue in impl.CalculateReferencesToReplace(sourceObject,
			                                                                   sourceAttrName,
			                                                                   sourceLoadedRefAttrsCache,
			                                                                   targetObject,
			                                                                   targetAttrName,
			                                                                   targetLoadedRefAttrsCache,
			                                                                   ignoredTypesPairIds,
			                                                                   keepReferencesTo))
			{
				yield return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Replace);
			}

			foreach (SystemEntry refValue in impl.CalculateReferencesToAdd(sourceObject,
			                                                               sourceAttrName,
			                                                               sourceLoadedRefAttrsCache,
			                                                               targetObject,
			                                                               targetAttrName,
			                                                               targetLoadedRefAttrsCache,
			                                                               ignoredTypesPairIds,
			                                                               keepReferencesTo))
			{
				yield return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Add);
			}

			// Passed to the delete step; true only when the options say references with no mapping
			// should be removed.
			bool removeNotMapped = options.NotMappedAction == NotMappedReferencesAction.Remove;
			ICollection<string> ignoredTargetTypes = options.IgnoredTargetTypesEnabled ? options.IgnoredTargetTypes : EmptyArray<string>.Instance;

			foreach (SystemEntry refValue in impl.CalculateReferencesToDelete(targetObject,
			                                                                  targetAttrName,
			                                                                  targetLoadedRefAttrsCache,
			                                                                  ignoredTypesPairIds,
			                                                                  ignoredTargetTypes,
			                                                                  removeNotMapped,
			                                                                  keepReferencesTo))
			{
				yield return CreateRefAttrOperationValue(refValue, QcAttributeOperation.Delete);
			}
		}

		private ReferencesCalculatorImplementation GetImplementation(OperationType opType)
		{
			ReferencesCalculatorImplementation impl;
			if (!implementations.TryGetValue(opType, out impl))
			{
				// Unknown operation types are rejected rather than treated as no change.
				throw new InvalidOperationException();
			}
			return impl;
		}

		/// <summary>
		/// Creates and initializes a RefAttributeOperationValue object
		/// </summary>
		/// <param name="value">The SystemEntry object representing the value to be added, replaced or deleted.</param>
		/// <param name="attrOperation">The attribute operation (replace, add or delete)</param>
		/// <returns>The initialized RefAttributeOperationValue object</returns>
		private RefAttributeOperationValue CreateRefAttrOperationValue(SystemEntry value, QcAttributeOperation attrOperation)
		{
			var op = new RefAttributeOperationValue
			{
			    ValueSystemEntry = value,
			    AttributeOperation = attrOperation,
			};
			return op;
		}

		/// <summary>
		/// Gets the ids of the management agent type pairs that are ignored.
		/// </summary>
		/// <param name="options">The <see cref="ReferencesSyncOptions"/> object containing logic options.</param>
		/// <returns>A collection of management agent type pair ids.</returns>
		private ICollection<Guid> GetIgnoredTypesPairIds(ReferencesSyncOptions options)
		{
			// With no active filter, or active filters that are empty, no type pair is ignored,
			// and the loop over every linked pair is skipped.
			if ((options.IgnoredSourceTypesEnabled && options.IgnoredSourceTypes.Count > 0)
				|| (options.IgnoredTargetTypesEnabled && options.IgnoredTargetTypes.Count > 0))
			{
				var ignoredTypesPairIds = new HashSet<Guid>();

				foreach (LinkedObjectTypesPair pair in connectionsPairConfig.LinkedObjectTypePairs)
				{
					string sourceObjectType = pair.ObjectType[sourceConnection.Id];
					string targetObjectType = pair.ObjectType[targetConnection.Id];

					// Source and target filtering are both checked for every pair; a pair is
					// ignored when either filter ignores it.
					if (options.IgnoredSourceTypesEnabled)
					{
						bool sourceTypeIgnored = options.IgnoredSourceTypes.Contains(sourceObjectType);
						// Inversion makes the list an allow list: e.g. a list holding "user" with
						// inversion on ignores every pair whose source type is not "user".
						if ((sourceTypeIgnored && !options.InvertIgnoredSourceTypes) ||
						    (!sourceTypeIgnored && options.InvertIgnoredSourceTypes))
						{
							ignoredTypesPairIds.Add(pair.Id);
						}
					}
					if (options.IgnoredTargetTypesEnabled)
					{
						bool targetTypeIgnored = options.IgnoredTargetTypes.Contains(targetObjectType);
						if ((targetTypeIgnored && !options.InvertIgnoredTargetTypes) ||
						    (!targetTypeIgnored && options.InvertIgnoredTargetTypes))
						{
							ignoredTypesPairIds.Add(pair.Id);
						}
					}
				}
				return ignoredTypesPairIds;
			}
			// The shared empty instance is handed to callers as the ignored collection.
			return EmptyArray<Guid>.Instance;
		}

		/// <summary>
		/// Gets the first referenced entry from the reference attribute.
		/// </summary>
		/// <param name="targetObject">The target connector space <see cref="SystemEntry" /> object.</param>
		/// <param name="targetAttrName">Name of the target reference attribute.</param>
		/// <param name="targetLoadedRefAttrsCache">The target object <see cref="LoadedReferencesCache" /> object.</param>
		/// <returns>The referenced <see cref="SystemEntry" /> object.</returns>
		private SystemEntry GetTargetReferencedEntry(SystemEntry targetObject, string targetAttrName, LoadedReferencesCache targetLoadedRefAttrsCache)
		{
			Guid targetAnchor = AnchorBuilder.CreateAnchor(targetObject, targetConnection.UniqueIdAttributes);
			IDictionary<Guid, SystemEntry> targetReferences;
			if (targetLoadedRefAttrsCache.GetLoadedObjectReferencesCache(targetAnchor).LoadedReferences.TryGetValue(targetAttrName, out targetReferences)
				&& targetReferences.Any())
			{
				// Dictionary order is not defined, so when several references are loaded, which
				// one is returned is arbitrary; null means none are loaded.
				return targetReferences.First().Value;
			}
			return null;
		}
	}
}
