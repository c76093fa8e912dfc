/*
 * Groups nested-operation rules by direction and by distinct target object rule, and builds one
 * sub-calculator per group. Each group's rules are split into simple attribute rules and reference
 * rules. Each kind gets its own calculator only when the group has such rules, and the group also
 * gets a descriptor whose cookie identifies the object rule. Forward groups use the resolved
 * nested type on the target side, while back-sync groups use it on the source side.
 * CalculateNestedOperations runs all forward sub-calculators and then all back-sync ones against
 * the same root operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public class NestedOperationsCalculator
    {
        /// <summary>
        /// Filled only by the constructor, with forward sub-calculators followed by back-sync ones;
        /// this order is the run order.
        /// </summary>
        private readonly IList<TargetObjectRuleNestedOperationsCalculator> subCalculators = new List<TargetObjectRuleNestedOperationsCalculator>();

        public NestedOperationsCalculator(AttributeGenerationRuleCollection nestedOperationsRules,
                                          ConnectionContext sourceConnectionContext,
                                          ConnectionContext targetConnectionContext,
                                          string sourceObjectType,
                                          string targetObjectType,
                                          IReferencesResolver sourceReferencesResolver,
                                          IReferencesResolver targetReferencesResolver,
                                          QcExtensionCommandProcessor extensionCommandProcessor,
                                          IOperationCalculatorHelper operationCalculatorHelper,
                                          IOperationDetailsKeeper operationDetailsKeeper)
        {
            AttributeGenerationRuleCollection forwardRules = AttributeGenerationRuleUtils.ExceptBackSyncRules(nestedOperationsRules);
            AttributeGenerationRuleCollection backwardRules = AttributeGenerationRuleUtils.BackSyncRules(nestedOperationsRules);

            // Distinct with ObjectRuleComparer collapses rules that point at equal object rules,
            // so each nested object rule gets exactly one sub-calculator per direction.
            ObjectRule[] forwardTargetObjectRules = forwardRules.Select(rule => rule.TargetObjectRule).Distinct(ObjectRuleComparer.Instance).ToArray();
            ObjectRule[] backwardTargetObjectRules = backwardRules.Select(rule => rule.TargetObjectRule).Distinct(ObjectRuleComparer.Instance).ToArray();

            // The source schema for the root source type is fetched once and shared by all forward
            // groups; the target schema is fetched per group.
            AttributeSchemaCollection sourceAttributeSchemaCollection = sourceConnectionContext.UsedSchemaProvider.GetAttributes(sourceObjectType);

            foreach (ObjectRule targetObjectRule in forwardTargetObjectRules)
            {
                // The nested objects' type comes from the object rule, so the target schema is
                // looked up for that type and not for targetObjectType.
                string resolvedTargetObjectType = ResolveObjectsUtils.GetTargetObjectType(targetObjectRule);
                AttributeSchemaCollection targetAttributeSchemaCollection = targetConnectionContext.UsedSchemaProvider.GetAttributes(resolvedTargetObjectType);

                // Restricts the rules to those whose target object rule equals the current group's
                // rule.
                AttributeGenerationRuleCollection relatedForwardRules = AttributeGenerationRuleUtils.WhereTargetObjectRuleEquals(forwardRules, targetObjectRule);

                // Reference classification receives the root types sourceObjectType and
                // targetObjectType, not resolvedTargetObjectType.
                AttributeGenerationRuleCollection simpleForwardRules = AttributeGenerationRuleUtils.ExceptReferenceRules(relatedForwardRules,
                                                                                                                          sourceObjectType,
                                                                                                                          sourceConnectionContext.UsedSchemaProvider,
                                                                                                                          targetObjectType,
                                                                                                                          targetConnectionContext.UsedSchemaProvider);

                // Stays null when the group has no simple rules; the base class skips a null
                // calculator.
                AttributeRulesCalculator simpleForwardRulesCalc = null;
                if (simpleForwardRules.Count > 0)
                {
                    simpleForwardRulesCalc = new AttributeRulesCalculator(simpleForwardRules,
                                                                          sourceAttributeSchemaCollection,
                                                                          targetAttributeSchemaCollection,
                                                                          extensionCommandProcessor,
                                                                          sourceReferencesResolver,
                                                                          targetReferencesResolver,
                                                                          sourceConnectionContext,
                                                                          targetConnectionContext,
                                                                          null);
                }

                AttributeGenerationRuleCollection refForwardRules = AttributeGenerationRuleUtils.ReferenceRules(relatedForwardRules,
                                                                                                                sourceObjectType,
                                                                                                                sourceConnectionContext.UsedSchemaProvider,
                                                                                                                targetObjectType,
                                                                                                                targetConnectionContext.UsedSchemaProvider);

                // Stays null when the group has no reference rules, which the base class also
                // handles.
                ReferenceRulesCalculator refForwardRulesCalc = null;
                if (refForwardRules.Count > 0)
                {
                    refForwardRulesCalc = new ReferenceRulesCalculator(refForwardRules, sourceAttributeSchemaCollection, targetAttributeSchemaCollection, sourceReferencesResolver, targetReferencesResolver, operationDetailsKeeper);
                }

                // For forward groups, the descriptor records the root source type as the source
                // type and the resolved nested type as the target type.
                NestedOperationsDescriptor descriptor = CreateNestedOperationsDescriptor(targetObjectRule, sourceObjectType, resolvedTargetObjectType, false);
                var calc = new ForwardNestedOperationsCalculator(targetObjectRule, descriptor, simpleForwardRulesCalc, refForwardRulesCalc, operationCalculatorHelper, operationDetailsKeeper, targetReferencesResolver);
                subCalculators.Add(calc);
            }

            // In back-sync, the target schema is the root target type's and is fetched once for
            // all groups.
            AttributeSchemaCollection targetObjectAttributeSchemaCollection = targetConnectionContext.UsedSchemaProvider.GetAttributes(targetObjectType);
            foreach (ObjectRule targetObjectRule in backwardTargetObjectRules)
            {
                string resolvedTargetObjectType = ResolveObjectsUtils.GetTargetObjectType(targetObjectRule);
                // Back-sync nested objects live on the source side, so the resolved type is looked
                // up in the source schema provider.
                AttributeSchemaCollection sourceObjectAttributeSchemaCollection = sourceConnectionContext.UsedSchemaProvider.GetAttributes(resolvedTargetObjectType);

                AttributeGenerationRuleCollection relatedBackwardRules = AttributeGenerationRuleUtils.WhereTargetObjectRuleEquals(backwardRules, targetObjectRule);

                AttributeGenerationRuleCollection simpleBackwardRules = AttributeGenerationRuleUtils.ExceptReferenceRules(relatedBackwardRules,
                                                                                                                          sourceObjectType,
                                                                                                                          sourceConnectionContext.UsedSchemaProvider,
                                                                                                                          targetObjectType,
                                                                                                                          targetConnectionContext.UsedSchemaProvider);

                AttributeRulesCalculator simpleBackwardRulesCalc = null;
                if (simpleBackwardRules.Count > 0)
                {
                    // Here the source schema belongs to the resolved nested type and the target
                    // schema to the root target type, the opposite of the forward case.
                    simpleBackwardRulesCalc = new AttributeRulesCalculator(simpleBackwardRules,
                                                                           sourceObjectAttributeSchemaCollection,
                                                                           targetObjectAttributeSchemaCollection,
                                                                           extensionCommandProcessor,
                                                                           sourceReferencesResolver,
                                                                           targetReferencesResolver,
                                                                           sourceConnectionContext,
                                                                           targetConnectionContext,
                                                                           null);
                }

                AttributeGenerationRuleCollection refBackwardRules = AttributeGenerationRuleUtils.ReferenceRules(relatedBackwardRules,
                                                                                                                 sourceObjectType,
                                                                                                                 sourceConnectionContext.UsedSchemaProvider,
                                                                                                                 targetObjectType,
                                                                                                                 targetConnectionContext.UsedSchemaProvider);

                ReferenceRulesCalculator refBackwardRulesCalc = null;
                if (refBackwardRules.Count > 0)
                {
                    refBackwardRulesCalc = new ReferenceRulesCalculator(refBackwardRules, sourceObjectAttributeSchemaCollection, targetObjectAttributeSchemaCollection, sourceReferencesResolver, targetReferencesResolver, operationDetailsKeeper);
                }

                // The descriptor records the resolved nested type as the source type and the root
                // target type as the target type, and is flagged as back-sync so its cookie is
                // prefixed.
                NestedOperationsDescriptor descriptor = CreateNestedOperationsDescriptor(targetObjectRule, resolvedTargetObjectType, targetObjectType, true);
                var calc = new BackSyncNestedOperationsCalculator(targetObjectRule, descriptor, simpleBackwardRulesCalc, refBackwardRulesCalc, operationCalculatorHelper, operationDetailsKeeper, sourceReferencesResolver);
                subCalculators.Add(calc);
            }
        }

        /// <summary>
        /// Each sub-calculator decides on its own whether to attach its descriptor to the root
        /// request, so a root can receive several descriptors or none.
        /// </summary>
        public void CalculateNestedOperations(IOperation rootOperation)
        {
            foreach (TargetObjectRuleNestedOperationsCalculator calculator in subCalculators)
            {
                calculator.CalculateNestedOperations(rootOperation);
            }
        }

        /// <summary>
        /// The cookie encodes the rule kind and its parameters. For example, a referenced-object
        /// rule on attribute "manager" to type "user" gives "ReferencedObject.manager.user", or
        /// "BackSync.ReferencedObject.manager.user" in back-sync. A parent-container rule on type
        /// "ou" gives "ParentContainer.ou".
        /// </summary>
        private static NestedOperationsDescriptor CreateNestedOperationsDescriptor(ObjectRule objectRule, string sourceObjectType, string targetObjectType, bool isBackSync)
        {
            var descriptor = new NestedOperationsDescriptor();

            descriptor.TargetObjectsType = targetObjectType;
            descriptor.SourceObjectsType = sourceObjectType;

            if (objectRule.RuleType == ObjectRuleType.ReferencedObject)
            {
                ReferencedObjectRule referencedObjectRule = objectRule.AsReferencedObjectRule;
                descriptor.Cookie = String.Format("{0}.{1}.{2}", ObjectRuleType.ReferencedObject.ToString(), referencedObjectRule.ReferenceAttribute, referencedObjectRule.ReferencedObjectType);
            }
            else if (objectRule.RuleType == ObjectRuleType.ParentContainer)
            {
                descriptor.Cookie = String.Format("{0}.{1}", ObjectRuleType.ParentContainer.ToString(), objectRule.AsParentContainerRule.ParentContainerType);
            }
            else
            {
                // Any other object rule type aborts construction of the whole calculator.
                throw new InvalidOperationException();
            }

            if (isBackSync)
            {
                // The prefix keeps the back-sync cookie distinct from the forward cookie for an
                // equal object rule, since the cookie is the key passed to KeepNestedOperations.
                descriptor.Cookie = String.Format("{0}.{1}", "BackSync", descriptor.Cookie);
            }

            return descriptor;
        }
    }
}
