/*
 * Applies a collection of attribute generation rules to one operation. Results go into the forward
 * request for the target object and into the back-sync request for the source object. Merge rules
 * are worked out inline by comparing the current source values, the current target values and the
 * last-synced values held in merge storage. Reverse-sync rules run through a second rule
 * calculator, built with the schemas and contexts swapped, against an adapter that swaps the
 * operation's sides. All other rules run forward. Every result passes through an AttributeSetter
 * chosen by request type, and Finish is called once after all rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Common.Collections;
using Torritix.QuickConnect.Common.QcAttributeConverters;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.MappingStorage;

namespace Torritix.QuickConnect.Server.Calculators
{
	public class AttributeRulesCalculator
	{
		private readonly AttributeGenerationRuleCollection rules;
		private readonly AttributeGenerationRuleCalculator ruleCalculator;
		/// <summary>
		/// Built with the source schema and with the target and source contexts swapped, so
		/// reverse-sync rules produce values typed for, and aimed at, the source object.
		/// </summary>
		private readonly AttributeGenerationRuleCalculator backSyncRuleCalculator;
		private readonly IReferencesResolver sourceReferencesResolver;
		private readonly IReferencesResolver targetReferencesResolver;
		private readonly ConnectionContext sourceConnectionContext;
		private readonly ConnectionContext targetConnectionContext;

		private readonly ServiceModel.Internal.AttributeSchemaCollection sourceSchema;
		private readonly ServiceModel.Internal.AttributeSchemaCollection targetSchema;
		/// <summary>
		/// Holds the last synchronized values of each merge-rule attribute pair; when it is null,
		/// as with the short constructor, merge rules produce nothing.
		/// </summary>
		private readonly IMergeStorage mergeStorage;

		public AttributeRulesCalculator(AttributeGenerationRuleCollection rules, ServiceModel.Internal.AttributeSchemaCollection sourceSchema, ServiceModel.Internal.AttributeSchemaCollection targetSchema, QcExtensionCommandProcessor extensionCommandProcessor,
			IReferencesResolver sourceReferencesResolver, IReferencesResolver targetReferencesResolver, ConnectionContext sourceConnectionContext,
			ConnectionContext targetConnectionContext, IMergeStorage mergeStorage)
		{
			// Only rules and targetSchema are checked here; the resolvers, contexts and merge
			// storage may be null, and the short constructor passes null for all of them.
			if (rules == null)
			{
				throw new ArgumentNullException("rules");
			}
			if (targetSchema == null)
			{
				throw new ArgumentNullException("targetSchema");
			}

			this.rules = rules;
			this.sourceReferencesResolver = sourceReferencesResolver;
			this.targetReferencesResolver = targetReferencesResolver;

			// The forward calculator types values by the target schema and computes from the
			// source context towards the target context.
			ruleCalculator = new AttributeGenerationRuleCalculator(targetSchema, extensionCommandProcessor, sourceConnectionContext, targetConnectionContext);
			backSyncRuleCalculator = new AttributeGenerationRuleCalculator(sourceSchema, extensionCommandProcessor, targetConnectionContext, sourceConnectionContext);

			this.sourceConnectionContext = sourceConnectionContext;
			this.targetConnectionContext = targetConnectionContext;

			this.sourceSchema = sourceSchema;
			this.targetSchema = targetSchema;
			this.mergeStorage = mergeStorage;
		}

		/// <summary>
		/// For rules that need no references, connections or merge storage, as the password
		/// synchronisation rules.
		/// </summary>
		public AttributeRulesCalculator(AttributeGenerationRuleCollection rules, ServiceModel.Internal.AttributeSchemaCollection sourceSchema, ServiceModel.Internal.AttributeSchemaCollection targetSchema, QcExtensionCommandProcessor extensionCommandProcessor)
			: this(rules, sourceSchema, targetSchema, extensionCommandProcessor, null, null, null, null, null)
		{
		}

		/// <summary>
		/// Runs the rules in collection order. Results for the same attribute from several rules
		/// are combined by the setters. An exception from any rule ends the loop before Finish, and
		/// any results already added stay in the requests.
		/// </summary>
		public void CalcAttributeRules(IOperation operation)
		{
			if (operation == null)
			{
				throw new ArgumentNullException("operation");
			}

			// The setters write straight into the requests' attribute collections; a null request
			// gets a setter that discards results, so reverse-sync results are dropped when there
			// is no back-sync request.
			AttributeSetter targetAttributeResultSetter = CreateAttributeSetter(operation.TargetObject, operation.OperationRequest);
			AttributeSetter sourceAttributeResultSetter = CreateAttributeSetter(operation.SourceObject, operation.BackSyncRequest);

			// One adapter is shared by all reverse-sync rules in this run.
			var backSyncOperation = new BackSyncOperationAdapter(operation);

			foreach (AttributeGenerationRule rule in rules)
			{
				if (rule.ValueRule.RuleType == ValueGenerationRuleType.MergeRule)
				{
					// Merging needs storage and both objects; if any of them is missing, the rule
					// yields nothing and falls through to the continue below.
					if (mergeStorage != null && operation.SourceObject != null && operation.TargetObject != null)
					{
						var mergeRule = rule.ValueRule.AsMergeValueRule;
						string sourceAttrName = mergeRule.SourceAttributeName;
						string targetAttrName = rule.TargetAttributeName;

						AttributeSchemaDefinition sourceFlatAttr;
						if (!sourceSchema.TryGetValue(sourceAttrName, out sourceFlatAttr))
						{
							throw new AttributeNotFoundInSchemaException(sourceAttrName);
						}

						AttributeSchemaDefinition targetFlatAttr;
						if (!targetSchema.TryGetValue(targetAttrName, out targetFlatAttr))
						{
							throw new AttributeNotFoundInSchemaException(targetAttrName);
						}

						// The key holds both anchors and both attribute names, so each object pair
						// and attribute pairing keeps its own history. The contexts must be
						// non-null here, because their connections supply the unique-id
						// attributes.
						var mergingKey = new MergingDataKey();
						mergingKey.Anchor[operation.SourceConnectionId] = AnchorBuilder.CreateAnchor(operation.SourceObject, sourceConnectionContext.Connection.UniqueIdAttributes);
						mergingKey.Anchor[operation.TargetConnectionId] = AnchorBuilder.CreateAnchor(operation.TargetObject, targetConnectionContext.Connection.UniqueIdAttributes);
						mergingKey.AttributeName[operation.SourceConnectionId] = sourceAttrName;
						mergingKey.AttributeName[operation.TargetConnectionId] = targetAttrName;

						QcMergedAttributeValues lastSyncedValues = mergeStorage.GetMergingData(mergingKey);
						// Missing history is compared as an empty list, but lastSyncedValues is
						// still tested for null below, so an empty saved history can be told apart
						// from no history.
						IList<string> lastSyncedAttrValues = lastSyncedValues == null ? UnifiedConnectorModel.Internal.EmptyArray<string>.Instance : lastSyncedValues.Values;

						QcAttribute sourceAttribute = operation.SourceObject.Attributes[sourceAttrName];
						// A missing attribute on either object counts as having no values.
						IList<string> sourceAttrValues = sourceAttribute == null ? UnifiedConnectorModel.Internal.EmptyArray<string>.Instance : QcAttributeConverter.ConvertToString(sourceAttribute);

						QcAttribute targetAttribute = operation.TargetObject.Attributes[targetAttrName];
						IList<string> targetAttrValues = targetAttribute == null ? UnifiedConnectorModel.Internal.EmptyArray<string>.Instance : QcAttributeConverter.ConvertToString(targetAttribute);

						// Both sides already match, so nothing is written; history is saved only
						// when it is absent or differs. Comparisons ignore order but not case:
						// {"a","b"} equals {"b","a"} but not {"A","b"}.
						if (StringCollectionComparer.CompareUnordered(sourceAttrValues, targetAttrValues, StringComparer.Ordinal))
						{
							if (lastSyncedValues == null || !StringCollectionComparer.CompareUnordered(lastSyncedAttrValues, sourceAttrValues, StringComparer.Ordinal))
							{
								mergeStorage.SaveMergingData(mergingKey, new QcMergedAttributeValues(sourceAttrValues));
							}
						}
						else if (mergeRule.MethodToMerge == MergeMethod.OneWayMerge)
						{
							// One-way merge: if the source changed since the last sync, or there
							// is no history, the source replaces the target. History is not saved
							// here; it is saved on a later run, once both sides match.
							if (lastSyncedValues == null || !StringCollectionComparer.CompareUnordered(lastSyncedAttrValues, sourceAttrValues, StringComparer.Ordinal))
							{
								targetAttributeResultSetter.SetNewRuleResult(QcAttributeConverter.CreateAttributeFromString(
									targetAttrName, sourceAttrName, sourceAttrValues, targetFlatAttr.Type, QcAttributeOperation.Replace, false, false));
							}
							else if (!StringCollectionComparer.CompareUnordered(lastSyncedAttrValues, targetAttrValues, StringComparer.Ordinal))
							{
								// The source is unchanged since the last sync but differs from the
								// target, so the target's values flow back to the source through
								// the back-sync setter.
								sourceAttributeResultSetter.SetNewRuleResult(QcAttributeConverter.CreateAttributeFromString(
									sourceAttrName, targetAttrName, targetAttrValues, sourceFlatAttr.Type, QcAttributeOperation.Replace, false, false));
							}
						}
						else if (mergeRule.MethodToMerge == MergeMethod.TwoWayMerge)
						{
							// Keeps the source values minus those removed on the target since the
							// last sync, then adds the values newly added on the target. Example:
							// history {a,b}, source {a,b,c}, target {b,d}; the target removed {a},
							// so {b,c} is kept, then {d} is added, giving {b,c,d}. With no history
							// the result is the union. Except works as a set operation, so
							// duplicates collapse.
							var resultValues =
								sourceAttrValues
									.Except(lastSyncedAttrValues.Except(targetAttrValues))
									.Concat(targetAttrValues.Except(lastSyncedAttrValues).Except(sourceAttrValues))
									.ToList();

							// The same merged list replaces the values on both sides; at Finish,
							// the update setters drop the side whose values already match.
							targetAttributeResultSetter.SetNewRuleResult(QcAttributeConverter.CreateAttributeFromString(
								targetAttrName, sourceAttrName, resultValues, targetFlatAttr.Type, QcAttributeOperation.Replace, false, false));
							sourceAttributeResultSetter.SetNewRuleResult(QcAttributeConverter.CreateAttributeFromString(
								sourceAttrName, targetAttrName, resultValues, sourceFlatAttr.Type, QcAttributeOperation.Replace, false, false));
						}
						else
						{
							// An unknown merge method throws, which stops the whole calculation
							// for this operation.
							throw new NotSupportedException();
						}
					}
					// Merge rules never reach the generic calculators, even when they were skipped
					// above.
					continue;
				}

				// Reverse-sync rules resolve entries from the target object with the target
				// resolver. They compute against the swapped adapter, so the results land on the
				// source object.
				if (AttributeGenerationRuleUtils.IsReverseSyncRule(rule))
				{
					IList<SystemEntry> sourceSystemEntries = ResolveObjectsUtils.GetSourceObjects(rule.ValueRule, operation.TargetObject, targetReferencesResolver);
					foreach (SystemEntry sourceObject in sourceSystemEntries)
					{
						// Each resolved entry yields one result; several results for the same
						// attribute are combined by the setter.
						QcAttributeModification ruleResult = backSyncRuleCalculator.CalcRuleResult(rule, backSyncOperation, sourceObject);
						sourceAttributeResultSetter.SetNewRuleResult(ruleResult);
					}
				}
				else
				{
					// If no entries are resolved, this rule contributes nothing.
					IList<SystemEntry> sourceSystemEntries = ResolveObjectsUtils.GetSourceObjects(rule.ValueRule, operation.SourceObject, sourceReferencesResolver);
					foreach (SystemEntry sourceObject in sourceSystemEntries)
					{
						QcAttributeModification ruleResult = ruleCalculator.CalcRuleResult(rule, operation, sourceObject);
						targetAttributeResultSetter.SetNewRuleResult(ruleResult);
					}
				}
			}

			// Finish runs only after all rules, so the update setters compare each combined
			// modification against the current object once.
			targetAttributeResultSetter.Finish();
			sourceAttributeResultSetter.Finish();
		}

		/// <summary>
		/// Presents the wrapped operation with its sides exchanged: the source and target ids, the
		/// objects and the two requests swap places. Type always reports Updating, whatever the
		/// wrapped operation is.
		/// </summary>
		private class BackSyncOperationAdapter : IOperation
		{
			private readonly IOperation innerOperation;

			public BackSyncOperationAdapter(IOperation operation)
			{
				innerOperation = operation;
			}

			public OperationType Type
			{
				get { return OperationType.Updating; }
			}

			public Guid SourceConnectionId
			{
				get { return innerOperation.TargetConnectionId; }
			}

			public SystemEntry SourceObject
			{
				get { return innerOperation.TargetObject; }
			}

			public Guid TargetConnectionId
			{
				get { return innerOperation.SourceConnectionId; }
			}

			public SystemEntry TargetObject
			{
				get { return innerOperation.SourceObject; }
			}

			public Request OperationRequest
			{
				get { return innerOperation.BackSyncRequest; }
			}

			public Request BackSyncRequest
			{
				get { return innerOperation.OperationRequest; }
			}
		}

		/// <summary>
		/// A provision request gets a setter that collects whole attributes with no diffing. Update
		/// and deprovision requests get a setter that diffs against targetObject at Finish. A null
		/// request or any other type gets a setter that discards everything.
		/// </summary>
		public static AttributeSetter CreateAttributeSetter(SystemEntry targetObject, Request request)
		{
			if (request == null)
			{
				return EmptyAttributeSetter.Instance;
			}

			switch (request.Type)
			{
				case RequestType.Provision:
					return new ProvisionOperationAttributeSetter(request.AsProvisionRequest().Attributes);

				case RequestType.Update:
					return new UpdateOperationAttributeSetter(targetObject, request.AsUpdateRequest().Attributes);

				case RequestType.Deprovision:
					// Deprovision requests carry modification lists like updates, so they share
					// the update setter.
					return new UpdateOperationAttributeSetter(targetObject, request.AsDeprovisionRequest().Attributes);

				default:
					return EmptyAttributeSetter.Instance;
			}
		}

		/// <summary>
		/// The contract is to call SetNewRuleResult any number of times, then Finish once.
		/// </summary>
		public abstract class AttributeSetter
		{
			public abstract void SetNewRuleResult(QcAttributeModification ruleResult);

			public abstract void Finish();
		}

		private class EmptyAttributeSetter : AttributeSetter
		{
			public static readonly EmptyAttributeSetter Instance = new EmptyAttributeSetter();

			public override void SetNewRuleResult(QcAttributeModification ruleResult)
			{
			}

			public override void Finish()
			{
			}
		}

		/// <summary>
		/// Gathers the modifications in the request's own collection, combining repeats of a name;
		/// Finish then trims the collection to the changes the current object actually needs.
		/// </summary>
		private class UpdateOperationAttributeSetter : AttributeSetter
		{
			private readonly SystemEntry targetObject;
			private readonly QcAttributeModificationCollection dstAttributesCollection;

			public UpdateOperationAttributeSetter(SystemEntry targetObject, QcAttributeModificationCollection dstAttributesCollection)
			{
				this.targetObject = targetObject;
				this.dstAttributesCollection = dstAttributesCollection;
			}

			public override void SetNewRuleResult(QcAttributeModification ruleResult)
			{
				if (ruleResult != null)
				{
					QcAttributeModification newValue = ruleResult;
					// The existing entry may be one the request held before any rule ran, and it
					// is combined with the new result too.
					QcAttributeModification oldAttr = dstAttributesCollection[ruleResult.Name];
					if (oldAttr != null)
					{
						newValue = CombineAttributes(oldAttr, ruleResult);
					}
					dstAttributesCollection.Add(newValue);
				}
			}

			public override void Finish()
			{
				if (targetObject != null)
				{
					CalcAttributesToSet(dstAttributesCollection, targetObject);
				}
			}

			/// <summary>
			/// Two modifications of one attribute must use the same operation, or an
			/// InvalidOperationException is thrown. The values are joined without duplicates and
			/// take the second one's type: Add {a,b} plus Add {b,c} gives Add {a,b,c}.
			/// </summary>
			private static QcAttributeModification CombineAttributes(QcAttributeModification attr1, QcAttributeModification attr2)
			{
				if (attr1.Operation != attr2.Operation)
				{
					throw new InvalidOperationException(String.Format(Torritix.QuickConnect.ServerCommon.Properties.ErrorStrings.RulesWithDifferentOptions, attr1.Name));
				}

				var mergedValues = QcAttributeConverter.ConvertToString(attr1)
					.Concat(QcAttributeConverter.ConvertToString(attr2))
					.Distinct();

				return QcAttributeConverter.CreateAttributeFromString(attr2.Name, mergedValues.ToList(), attr2.Type, attr2.Operation, false, false);
			}

			/// <summary>
			/// The collection is copied and then cleared, so the request keeps the same collection
			/// object, now refilled with only the modifications that change something.
			/// </summary>
			private static void CalcAttributesToSet(QcAttributeModificationCollection dstAttributesCollection, SystemEntry targetEntry)
			{
				var oldModsCollection = new QcAttributeModificationCollection();
				dstAttributesCollection.CopyTo(oldModsCollection);
				dstAttributesCollection.Clear();

				foreach (QcAttributeModification attrMod in oldModsCollection)
				{
					QcAttributeModification itemRes = CalcAttributeToSet(attrMod, targetEntry.Attributes[attrMod.Name]);
					if (itemRes != null)
					{
						dstAttributesCollection.Add(itemRes);
					}
				}
			}

			/// <summary>
			/// An operation outside Add, Delete and Replace yields null, so the caller removes that
			/// modification.
			/// </summary>
			private static QcAttributeModification CalcAttributeToSet(QcAttributeModification newAttr, QcAttribute oldAttr)
			{
				switch (newAttr.Operation)
				{
					case QcAttributeOperation.Add:
						return CalcAttributeToAdd(newAttr, oldAttr);

					case QcAttributeOperation.Delete:
						return CalcAttributeToDelete(newAttr, oldAttr);

					case QcAttributeOperation.Replace:
						return CalcAttributeToReplace(newAttr, oldAttr);
				}
				// default case - unknown operation, just ignore modification. 
				return null;
			}

			/// <summary>
			/// Keeps only the values the object lacks: with object {a,b}, adding {b,c} becomes Add
			/// {c}, and adding {a} becomes null. An empty Add always yields null.
			/// </summary>
			private static QcAttributeModification CalcAttributeToAdd(QcAttributeModification newAttr, QcAttribute oldAttr)
			{
				if (newAttr.Values.Count == 0)
				{
					return null;
				}

				// Adding all new attributes if attribute not found in update
				if (oldAttr == null || oldAttr.Values.Count == 0)
				{
					return newAttr;
				}

				IEnumerable<string> obsoleteValues = QcAttributeConverter.ConvertToString(oldAttr);

				IEnumerable<string> newValues = QcAttributeConverter.ConvertToString(newAttr);
				IEnumerable<string> added = newValues.Except(obsoleteValues);

				using (var result = new EmptyCheckEnumerable<string>(added))
				{
					if (!result.IsEmpty)
					{
						return QcAttributeConverter.CreateAttributeFromString(newAttr.Name, result.ToList(), newAttr.Type, newAttr.Operation, false, false);
					}
				}
				return null;
			}

			/// <summary>
			/// Keeps only the values the object really has: with object {a,b}, deleting {b,c}
			/// becomes Delete {b}. If the object has no values for the attribute, there is nothing
			/// to delete.
			/// </summary>
			private static QcAttributeModification CalcAttributeToDelete(QcAttributeModification newAttr, QcAttribute oldAttr)
			{
				if (newAttr.Values.Count == 0)
				{
					return null;
				}

				// If attribute not found in update, nothing to delete
				if (oldAttr == null || oldAttr.Values.Count == 0)
				{
					return null;
				}

				IEnumerable<string> obsoleteValues = QcAttributeConverter.ConvertToString(oldAttr);

				IEnumerable<string> newValues = QcAttributeConverter.ConvertToString(newAttr);
				IEnumerable<string> added = newValues.Intersect(obsoleteValues);

				using (var result = new EmptyCheckEnumerable<string>(added))
				{
					if (!result.IsEmpty)
					{
						return QcAttributeConverter.CreateAttributeFromString(newAttr.Name, result.ToList(), newAttr.Type, newAttr.Operation, false, false);
					}
				}
				return null;
			}

			/// <summary>
			/// Returns the Replace only if it changes the object. If the counts differ it is sent
			/// as is, so an empty new value list clears an attribute that has values. If the counts
			/// are equal, old {a,b} with new {b,a} gives null, but old {a} with new {A} is
			/// replaced, because comparison is ordinal.
			/// </summary>
			private static QcAttributeModification CalcAttributeToReplace(QcAttributeModification newAttr, QcAttribute oldAttr)
			{
				// If attribute not found in update, we can set new data
				if (oldAttr == null || oldAttr.Values.Count == 0)
				{
					return newAttr.Values.Count != 0 ? newAttr : null;
				}

				if (newAttr.Values.Count != oldAttr.Values.Count)
				{
					return newAttr;
				}

				// The single-value case compares one string from each side, ordinally.
				if (newAttr.Values.Count == 1 && oldAttr.Values.Count == 1)
				{
					var oldValue = QcAttributeConverter.ConvertToSingleString(oldAttr);
					var newValue = QcAttributeConverter.ConvertToSingleString(newAttr);

					if (!String.Equals(oldValue, newValue, StringComparison.Ordinal))
					{
						return newAttr;
					}
				}
				else
				{
					var oldValue = QcAttributeConverter.ConvertToString(oldAttr);
					var newValue = QcAttributeConverter.ConvertToString(newAttr);

					if (!StringCollectionComparer.CompareUnordered(newValue, oldValue, StringComparer.Ordinal))
					{
						return newAttr;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Builds the attribute list of an object being provisioned. Empty results are skipped, and
		/// repeated names are combined. Finish does nothing, because there is no existing object to
		/// compare against.
		/// </summary>
		private class ProvisionOperationAttributeSetter : AttributeSetter
		{
			private readonly QcAttributeCollection dstAttributesCollection;

			public ProvisionOperationAttributeSetter(QcAttributeCollection dstAttributesCollection)
			{
				this.dstAttributesCollection = dstAttributesCollection;
			}

			public override void SetNewRuleResult(QcAttributeModification ruleResult)
			{
				if (ruleResult != null && ruleResult.Values.Count != 0)
				{
					QcAttribute newValue = ruleResult;
					QcAttribute oldAttr = dstAttributesCollection[ruleResult.Name];
					if (oldAttr != null)
					{
						newValue = CombineAttributes(oldAttr, ruleResult);
					}
					dstAttributesCollection.Add(newValue);
				}
			}

			public override void Finish()
			{
			}

			/// <summary>
			/// Unlike the update setter, this does not check that the operations match, and the
			/// combined attribute is always a Replace.
			/// </summary>
			private static QcAttributeModification CombineAttributes(QcAttribute attr1, QcAttribute attr2)
			{
				var mergedValues = QcAttributeConverter.ConvertToString(attr1)
					.Concat(QcAttributeConverter.ConvertToString(attr2))
					.Distinct();

				return QcAttributeConverter.CreateAttributeFromString(attr2.Name, mergedValues.ToList(), attr2.Type, QcAttributeOperation.Replace, false, false);
			}
		}
	}
}
