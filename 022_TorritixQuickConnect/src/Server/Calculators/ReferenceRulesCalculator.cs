/*
 * Applies reference attribute generation rules to one operation at a time and stores the resulting
 * reference values through the operation details keeper. CalcReferenceRules walks the rules in
 * order and sends each one down one of two paths. Reverse-sync rules take the back-sync path,
 * which writes to a source attribute through the source resolver. All other rules take the forward
 * path, which writes to a target attribute through the target resolver. Both paths record each
 * attribute that received values in the updated reference attribute collection chosen for the
 * request. Apart from that collection, the calculator changes no state of its own; schemas,
 * resolvers and keeper are fixed at construction.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    using System;
    using System.Linq;

    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.ServerCommon.Exceptions;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Applies reference attribute generation rules to operations and keeps the resulting operation values.
    /// </summary>
    public class ReferenceRulesCalculator
    {
        /// <summary>
        /// Collection of attribute generation rules for reference attributes.
        /// </summary>
        private readonly AttributeGenerationRuleCollection referenceRules;

        /// <summary>
        /// Source object schema.
        /// </summary>
        private readonly AttributeSchemaCollection sourceSchema;

        /// <summary>
        /// Target object schema.
        /// </summary>
        private readonly AttributeSchemaCollection targetSchema;

        /// <summary>
        /// References resolver of source objects.
        /// </summary>
        private readonly IReferencesResolver sourceReferencesResolver;

        /// <summary>
        /// References resolver of target objects.
        /// </summary>
        private readonly IReferencesResolver targetReferencesResolver;

        /// <summary>
        /// Operation details keeper.
        /// </summary>
        private readonly IOperationDetailsKeeper operationDetailsKeeper;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceRulesCalculator"/> class.
        /// </summary>
        /// <param name="referenceRules">Collection of attribute generation rules for reference attributes.</param>
        /// <param name="sourceSchema">Source object schema.</param>
        /// <param name="targetSchema">Target object schema.</param>
        /// <param name="sourceReferencesResolver">References resolver  of source objects.</param>
        /// <param name="targetReferencesResolver">References resolver of target objects.</param>
        /// <param name="operationDetailsKeeper">Operation details keeper.</param>
        public ReferenceRulesCalculator(
            AttributeGenerationRuleCollection referenceRules,
            AttributeSchemaCollection sourceSchema,
            AttributeSchemaCollection targetSchema,
            IReferencesResolver sourceReferencesResolver,
            IReferencesResolver targetReferencesResolver,
            IOperationDetailsKeeper operationDetailsKeeper)
        {
            // Verifies if arguments passed to method are valid.
            if (referenceRules == null)
            {
                // Only the rules, both schemas and the keeper are checked; the two resolvers are
                // stored as given.
                throw new ArgumentNullException("referenceRules");
            }

            if (sourceSchema == null)
            {
                throw new ArgumentNullException("sourceSchema");
            }

            if (targetSchema == null)
            {
                throw new ArgumentNullException("targetSchema");
            }

            if (operationDetailsKeeper == null)
            {
                throw new ArgumentNullException("operationDetailsKeeper");
            }

            this.referenceRules = referenceRules;
            this.sourceSchema = sourceSchema;
            this.targetSchema = targetSchema;
            this.sourceReferencesResolver = sourceReferencesResolver;
            this.targetReferencesResolver = targetReferencesResolver;
            this.operationDetailsKeeper = operationDetailsKeeper;
        }

        /// <summary>
        /// Calculates values of attributes for target objects using attribute generation rules.
        /// </summary>
        /// <param name="operation">Operation that requires attribute to be generated.</param>
        public virtual void CalcReferenceRules(IOperation operation)
        {
            // Verifies if arguments passed to method are valid
            if (operation == null)
            {
                // A null operation is rejected before any rule runs, so no partial values are kept
                // for it.
                throw new ArgumentNullException("operation");
            }

            // Rules run in collection order and all write into the same operation, so several
            // rules can add values for one operation.
            foreach (var rule in this.referenceRules)
            {
                // The reverse-sync test decides which side is written: the source side for
                // back-sync, the target side otherwise.
                if (AttributeGenerationRuleUtils.IsReverseSyncRule(rule))
                {
                    this.CalcBackSyncReferenceRule(rule, operation);
                }
                else
                {
                    this.CalcForwardReferenceRule(rule, operation);
                }
            }
        }

        /// <summary>
        /// Calculates forward sync reference attribute generation rule.
        /// </summary>
        /// <param name="rule">Attribute generation rule.</param>
        /// <param name="operation">Operation to which rule will be applied.</param>
        private void CalcForwardReferenceRule(AttributeGenerationRule rule, IOperation operation)
        {
            // Without a forward request there is nothing to write, and returning here also skips
            // the schema lookup, so no missing-attribute exception is thrown.
            if (operation.OperationRequest == null)
            {
                return;
            }

            // Names added to this collection later in the method mark the target attributes that
            // received reference values.
            QcAttributeNameCollection updatedRefAttributes = this.GetUpdatedRefAttributeNamesCollection(operation.OperationRequest);
            var targetAttributeName = rule.TargetAttributeName;

            AttributeSchemaDefinition targetAttrDefinition;
            // An unknown target attribute throws, which also stops every rule after this one for
            // the current operation.
            if (!targetSchema.TryGetValue(targetAttributeName, out targetAttrDefinition))
            {
                throw new AttributeNotFoundInSchemaException(targetAttributeName);
            }

            // calc value from target
            if (rule.ValueRule.RuleType == ValueGenerationRuleType.ReferenceAttributeUpdate)
            {
                // For a reference update rule, the target's current references are reused as Add
                // values with no replaced entry; for example, a target referencing A and B gives
                // two Add values, A and B.
                var refTargetValues = targetReferencesResolver.GetReferenceAttributeValues(operation.TargetObject, targetAttributeName);

                var targetOperationValues = refTargetValues.Select(s => new RefAttributeOperationValue()
                {
                    AttributeOperation = QcAttributeOperation.Add,
                    ReplacedValueSystemEntry = null,
                    ValueSystemEntry = s
                });

                // Any enumerates the lazy Select once; if the keeper enumerates the sequence
                // again, the projection runs again and builds new value objects.
                if (targetOperationValues.Any())
                {
                    this.operationDetailsKeeper.KeepReferenceOperationValues(operation, targetAttributeName, targetOperationValues);
                    updatedRefAttributes.Add(targetAttributeName);
                }

                // Returning here skips the source-object loop, so a reference update rule never
                // reads the source attribute.
                return;
            }

            // Past the reference update case the value rule is treated as an attribute value rule,
            // and its source attribute name gives the attribute to read on each source object.
            var sourceAttrName = rule.ValueRule.AsAttributeValueRule.SourceAttributeName;


            // Each resolved source object is handled on its own, so the keeper can be called
            // several times for the same target attribute, and the same name can be added more
            // than once.
            foreach (var sourceObject in ResolveObjectsUtils.GetSourceObjects(rule.ValueRule, operation.SourceObject, this.sourceReferencesResolver))
            {
                // if target attribute is singlevalued calc operation value for it
                if (targetAttrDefinition.IsSingleValued)
                {
                    // For a single-valued target, the resolver returns one operation value or
                    // null; on null nothing is kept and the attribute is not marked.
                    var opValue = this.targetReferencesResolver.GetSingleValuedRefAttrOperationValue(
                        sourceObject,
                        sourceAttrName,
                        operation.TargetObject,
                        targetAttributeName,
                        operation.Type,
                        rule.ReferencesSyncOptions);

                    if (opValue != null)
                    {
                        this.operationDetailsKeeper.KeepReferenceOperationValues(operation, targetAttributeName, new[] { opValue });
                        updatedRefAttributes.Add(targetAttributeName);
                    }
                }
                else // if multivalued then 
                {
                    // For a multivalued target, the resolver returns a sequence of operation
                    // values, which can be empty.
                    var refAttrOpValues = this.targetReferencesResolver.GetReferenceOperationValues(
                        sourceObject,
                        sourceAttrName,
                        operation.TargetObject,
                        targetAttributeName,
                        operation.Type,
                        rule.ReferencesSyncOptions);

                    // The wrapper reports whether the sequence is empty, and it is disposed at the
                    // end of the block, right after the keeper call.
                    using (var refAttrOpEnumerable = new EmptyCheckEnumerable<IRefAttributeOperationValue>(refAttrOpValues))
                    {
                        if (!refAttrOpEnumerable.IsEmpty)
                        {
                            this.operationDetailsKeeper.KeepReferenceOperationValues(operation, targetAttributeName, refAttrOpEnumerable);
                            updatedRefAttributes.Add(targetAttributeName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculates backsync reference attribute generation rule.
        /// </summary>
        /// <param name="rule">Attribute generation rule.</param>
        /// <param name="operation">Operation to which rule will be applied.</param>
        private void CalcBackSyncReferenceRule(AttributeGenerationRule rule, IOperation operation)
        {
            // Back-sync needs both an existing source object to write to and a back-sync request;
            // if either is missing the rule is skipped.
            if (operation.SourceObject == null || operation.BackSyncRequest == null)
            {
                return;
            }

            // Attribute names marked in this collection come from the back-sync request, not the
            // forward request.
            QcAttributeNameCollection updatedRefAttributes = this.GetUpdatedRefAttributeNamesCollection(operation.BackSyncRequest);
            // Roles are swapped here: the rule's target attribute name refers to an attribute in
            // the source schema.
            var sourceAttributeName = rule.TargetAttributeName;

            AttributeSchemaDefinition sourceAttrDefinition;
            // A missing source attribute throws, which stops every remaining rule for the current
            // operation.
            if (!this.sourceSchema.TryGetValue(sourceAttributeName, out sourceAttrDefinition))
            {
                throw new AttributeNotFoundInSchemaException(sourceAttributeName);
            }

            if (rule.ValueRule.RuleType == ValueGenerationRuleType.ReferenceAttributeUpdate)
            {
                // The source object's current references are reused as Add values, just as the
                // forward path reuses the target's references.
                var refTargetValues = this.sourceReferencesResolver.GetReferenceAttributeValues(operation.SourceObject, sourceAttributeName);

                var targetOperationValues = refTargetValues.Select(s => new RefAttributeOperationValue()
                {
                    AttributeOperation = QcAttributeOperation.Add,
                    ReplacedValueSystemEntry = null,
                    ValueSystemEntry = s
                });

                if (targetOperationValues.Any())
                {
                    this.operationDetailsKeeper.KeepBackSyncReferenceOperationValues(operation, sourceAttributeName, targetOperationValues);
                    updatedRefAttributes.Add(sourceAttributeName);
                }

                return;
            }

            // With roles swapped, the rule's source attribute name is read on the target-side
            // objects.
            var targetAttrName = rule.ValueRule.AsAttributeValueRule.SourceAttributeName;

            // The objects are resolved starting from the operation's target object through the
            // target resolver; null results are skipped below.
            foreach(var targetObject in ResolveObjectsUtils.GetSourceObjects(rule.ValueRule, operation.TargetObject, targetReferencesResolver))
            {
                // if target attribute is singlevalued calc operation value for it
                if (targetObject != null)
                {
                    // The single-valued or multivalued choice follows the source schema
                    // definition, since the source attribute is the one written.
                    if (sourceAttrDefinition.IsSingleValued)
                    {
                        // Both resolver calls on this path pass OperationType.Updating instead of
                        // the operation's own type.
                        var opValue = this.sourceReferencesResolver.GetSingleValuedRefAttrOperationValue(
                            targetObject,
                            targetAttrName,
                            operation.SourceObject,
                            sourceAttributeName,
                            OperationType.Updating,
                            rule.ReferencesSyncOptions);

                        // A null result means no back-sync value, so nothing is kept and the
                        // attribute is not marked.
                        if (opValue != null)
                        {
                            this.operationDetailsKeeper.KeepBackSyncReferenceOperationValues(operation, sourceAttributeName, new[] { opValue });
                            updatedRefAttributes.Add(sourceAttributeName);
                        }
                    }
                    else // if multivalued then 
                    {
                        var refAttrOpValues = this.sourceReferencesResolver.GetReferenceOperationValues(
                            targetObject,
                            targetAttrName,
                            operation.SourceObject,
                            sourceAttributeName,
                            OperationType.Updating,
                            rule.ReferencesSyncOptions);

                        // The wrapper reports whether the sequence is empty and is disposed right
                        // after the keeper call.
                        using (var refAttrOpEnumerable = new EmptyCheckEnumerable<IRefAttributeOperationValue>(refAttrOpValues))
                        {
                            if (!refAttrOpEnumerable.IsEmpty)
                            {
                                this.operationDetailsKeeper.KeepBackSyncReferenceOperationValues(operation, sourceAttributeName, refAttrOpEnumerable);
                                updatedRefAttributes.Add(sourceAttributeName);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Picks the request's own updated reference attribute collection by request type; for a
        /// null request or any other type it returns a new empty collection, so names added to it
        /// are kept nowhere.
        /// </summary>
        private QcAttributeNameCollection GetUpdatedRefAttributeNamesCollection(Request request)
        {
            if (request == null)
            {
                return new QcAttributeNameCollection();
            }

            // For example, a Provision request returns the collection from its provision form,
            // while a request of any other type reaches the final return.
            switch (request.Type)
            {
                case RequestType.Provision:
                    {
                        var provisionRequest = request.AsProvisionRequest();
                        return provisionRequest.UpdatedRefAttributes;
                    }
                case RequestType.Deprovision:
                    {
                        var deprovisionRequest = request.AsDeprovisionRequest();
                        return deprovisionRequest.UpdatedRefAttributes;
                    }
                case RequestType.Update:
                    {
                        var updateRequest = request.AsUpdateRequest();
                        return updateRequest.UpdatedRefAttributes;
                    }
            }

            // This fallback covers every request type not matched above.
            return new QcAttributeNameCollection();
        }
    }
}
