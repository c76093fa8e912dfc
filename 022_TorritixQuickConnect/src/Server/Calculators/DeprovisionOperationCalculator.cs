/*
 * Decides whether a synchronized object falls under deprovisioning and then fills in the
 * deprovision request for it. The constructor reads the sync settings once and creates only the
 * sub-calculators that the chosen criteria and action need; a field left null means that step is
 * not used. MeetCriteria tests the source object against the enabled criteria.
 * InternalCalculateOperation stamps the configured action on the request, runs the sub-calculators
 * for that action and reports whether the request carries any work. Both methods rely on each
 * sub-calculator being non-null whenever the matching flag or action is set.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    using System;

    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using JalneBex.ServiceModel;
    using ServiceModelAttributeGenerationRuleUtils = Torritix.QuickConnect.ServiceModel.AttributeGenerationRuleUtils;
    using Torritix.QuickConnect.Server.Extensions;
    using Torritix.QuickConnect.UnifiedConnectorModel;


    /// <summary>
    /// Each sub-calculator field is assigned only in the constructor, under the same criteria flag
    /// or action test that later guards its use.
    /// </summary>
    public class DeprovisionOperationCalculator : OperationCalculator
    {
        readonly DeprovisionSyncSettings syncSettings;
        readonly ScopeCalculator scopeCalculator;
        readonly FilterCalculator filterCalculator;
        readonly DeprovisionStatusCalculator deprovisionStatusCalculator;
        readonly ParentPathCalculator parentPathCalculator;
        readonly ObjectNameCalculator objectNameCalculator;
        readonly AttributeRulesCalculator attributeRulesCalculator;
        readonly ReferenceRulesCalculator referenceRulesCalculator;
        readonly DeprovisionActionCalculator deprovisionActionCalculator;
        readonly NestedOperationsCalculator nestedOperationsCalculator;


        public DeprovisionOperationCalculator(
            DeprovisionSyncSettings syncSettings,
            ConnectionContext sourceConnectionContext,
            ConnectionContext targetConnectionContext,
            string sourceObjectType,
            string targetObjectType,
            QcExtensionCommandProcessor extensionCommandProcessor,
            IOperationCalculatorHelper operationCalculatorHelper,
            IOperationDetailsKeeper operationDetailsKeeper)
        {
            // Only these four arguments are checked; the object types, helper and details keeper
            // are passed on unchecked to the sub-calculators.
            if (syncSettings == null) throw new ArgumentNullException("syncSettings");

            if (sourceConnectionContext == null) throw new ArgumentNullException("sourceConnectionContext");

            if (targetConnectionContext == null) throw new ArgumentNullException("targetConnectionContext");

            if (extensionCommandProcessor == null) throw new ArgumentNullException("extensionCommandProcessor");
            
            {
                // One value-rule calculator is shared by the filter, parent path and object name
                // calculators.
                var ruleCalculator = new ValueGenerationRuleCalculator(extensionCommandProcessor, sourceConnectionContext, targetConnectionContext);

                // The attributes-to-load calculator is built from the deprovision rules and feeds
                // both reference resolvers, so each side loads what those rules need.
                var attributesToLoadCalculator = new AttributesToLoadCalculator(sourceConnectionContext, targetConnectionContext, sourceObjectType, targetObjectType, syncSettings.DeprovisionRules);

                // Schema attributes are fetched once here and handed to both the attribute and the
                // reference rule calculators.
                var sourceConnectorAttributes = sourceConnectionContext.UsedSchemaProvider.GetAttributes(sourceObjectType);
                var targetConnectorAttributes = targetConnectionContext.UsedSchemaProvider.GetAttributes(targetObjectType);

                var sourceReferenceResolver = new SourceReferencesResolver(operationCalculatorHelper, attributesToLoadCalculator);
                var targetReferenceResolver = new TargetReferencesResolver(operationCalculatorHelper, attributesToLoadCalculator);

                this.syncSettings = syncSettings;

                // Criteria is a flag set, so several criteria can be enabled at once and each one
                // gets its own calculators; scope and filter always come as a pair for
                // MeetsConditions.
                if ((syncSettings.Criteria & DeprovisionCriteria.MeetsConditions) != 0) {
                    this.scopeCalculator = new ScopeCalculator(syncSettings.DeprovisionFromContainers, sourceConnectionContext.Connector);
                    this.filterCalculator = new FilterCalculator(syncSettings.DeprovisionCondition, ruleCalculator, sourceConnectionContext.Connection.UniqueIdAttributes);
                }

                // The status reader uses the source connector's deprovision configuration, because
                // the flag is read from the source object.
                if ((syncSettings.Criteria & DeprovisionCriteria.IsDeprovisioned) != 0) {
                    this.deprovisionStatusCalculator = new DeprovisionStatusCalculator(sourceConnectionContext.ConnectorConfig.DeprovisionConfiguration);
                }

                // Modify needs up to five calculators; Deprovision needs one; any other action,
                // such as Delete, builds none.
                if (syncSettings.Action == DeprovisionAction.Modify) {
                    // A null target container means the object is not moved, so no parent path
                    // calculator is made.
                    if (syncSettings.TargetContainer != null) {
                        this.parentPathCalculator = new DeprovisionParentPathCalculator(
                            syncSettings.TargetContainer,
                            targetConnectionContext.Connector,
                            ruleCalculator, 
                            operationCalculatorHelper);
                    }

                    // Name calculation runs only when at least one name rule exists.
                    if (syncSettings.NameGenerationRules.Count != 0) {
                        this.objectNameCalculator = new DeprovisionObjectNameCalculator(
                            syncSettings.NameGenerationRules,
                            ruleCalculator);
                    }

                    // The deprovision rules are split into nested-operation rules and the rest;
                    // the rest are split again below into plain attribute rules and reference
                    // rules.
                    AttributeGenerationRuleCollection attributeRules = ServiceModelAttributeGenerationRuleUtils.ExceptNestedOperationsRules(syncSettings.DeprovisionRules);

                    AttributeGenerationRuleCollection nestedOperationsRules = ServiceModelAttributeGenerationRuleUtils.NestedOperationsRules(syncSettings.DeprovisionRules);
                    // An empty rule group leaves its calculator null, and
                    // InternalCalculateOperation then skips that step.
                    if (nestedOperationsRules.Count != 0) {
                        this.nestedOperationsCalculator = new NestedOperationsCalculator(
                            nestedOperationsRules,
                            sourceConnectionContext,
                            targetConnectionContext,
                            sourceObjectType,
                            targetObjectType,
                            sourceReferenceResolver,
                            targetReferenceResolver,
                            extensionCommandProcessor,
                            operationCalculatorHelper,
                            operationDetailsKeeper);
                    }

                    // Plain attribute rules are those left after reference rules, as judged
                    // against both schemas, are removed.
                    AttributeGenerationRuleCollection generalAttributeRules = ServiceModelAttributeGenerationRuleUtils.ExceptReferenceRules(attributeRules, sourceObjectType, sourceConnectionContext.UsedSchemaProvider, targetObjectType,
                        targetConnectionContext.UsedSchemaProvider);
                    if (generalAttributeRules.Count != 0) {
                        this.attributeRulesCalculator = new AttributeRulesCalculator(
                            generalAttributeRules,
                            sourceConnectorAttributes,
                            targetConnectorAttributes,
                            extensionCommandProcessor,
                            sourceReferenceResolver,
                            targetReferenceResolver,
                            sourceConnectionContext,
                            targetConnectionContext,
                            operationCalculatorHelper.MergeStorage);
                    }

                    // Reference rules take the opposite side of the same split, so each non-nested
                    // rule lands in exactly one of the two calculators.
                    AttributeGenerationRuleCollection referenceRules = ServiceModelAttributeGenerationRuleUtils.ReferenceRules(attributeRules, sourceObjectType, sourceConnectionContext.UsedSchemaProvider, targetObjectType,
                        targetConnectionContext.UsedSchemaProvider);
                    if (referenceRules.Count != 0) {
                        this.referenceRulesCalculator = new ReferenceRulesCalculator(
                            referenceRules, 
                            sourceConnectorAttributes, 
                            targetConnectorAttributes, 
                            sourceReferenceResolver, 
                            targetReferenceResolver, 
                            operationDetailsKeeper);
                    }
                }
                else if (syncSettings.Action == DeprovisionAction.Deprovision) {
                    // The action calculator reads the target connector's deprovision
                    // configuration, because it writes to the target object.
                    this.deprovisionActionCalculator = new DeprovisionActionCalculator(targetConnectionContext.ConnectorConfig.DeprovisionConfiguration);
                }
            }
        }


        /// <summary>
        /// True as soon as one enabled criterion matches. Example: with IsDeleted and
        /// MeetsConditions set, a missing source object returns true at once, while a present one
        /// must pass both scope and filter.
        /// </summary>
        protected override bool MeetCriteria(IOperation operation)
        {
            // A missing source object can satisfy only IsDeleted; the other criteria need a source
            // object to inspect.
            if ((operation.SourceObject == null) && ((this.syncSettings.Criteria & DeprovisionCriteria.IsDeleted) != 0)) {
                return true;
            }

            // The deprovisioned test runs before the conditions test, so a flagged object is
            // accepted without evaluating scope or filter.
            if (operation.SourceObject != null) {
                // ReSharper disable once PossibleNullReferenceException
                if ((this.syncSettings.Criteria & DeprovisionCriteria.IsDeprovisioned) != 0 && this.deprovisionStatusCalculator.IsDeprovisioned(operation.SourceObject)) {
                    return true;
                }

                // Scope is checked before the filter, and the && short-circuit skips the filter
                // for objects out of scope.
                if ((this.syncSettings.Criteria & DeprovisionCriteria.MeetsConditions) != 0 && this.scopeCalculator.MeetScope(operation.SourceObject) && this.filterCalculator.MeetFilter(operation)) {
                    return true;
                }
            }

            // Also reached when the source object is missing and IsDeleted is not set.
            return false;
        }


        /// <summary>
        /// Returns whether the request holds something to execute; false means the operation has
        /// nothing to do.
        /// </summary>
        protected override bool InternalCalculateOperation(IOperation operation)
        {
            var requestTyped = operation.OperationRequest.AsDeprovisionRequest();

            // The action comes from the settings, not from the operation, so every operation
            // handled by this instance gets the same action.
            requestTyped.DeprovisionActionType = this.syncSettings.Action;

            switch (requestTyped.DeprovisionActionType) {
                // For Modify, each non-null calculator writes into the request in the order path,
                // name, attributes, references, nested; the result is true when any of attributes,
                // name, parent path, updated references or nested operations ended up non-empty.
                case DeprovisionAction.Modify:
                
                    if (this.parentPathCalculator != null) {
                        this.parentPathCalculator.CalcParentPath(operation);
                    }

                    if (this.objectNameCalculator != null) {
                        this.objectNameCalculator.CalcObjectName(operation);
                    }

                    if (this.attributeRulesCalculator != null) {
                        this.attributeRulesCalculator.CalcAttributeRules(operation);
                    }

                    if (this.referenceRulesCalculator != null) {
                        this.referenceRulesCalculator.CalcReferenceRules(operation);
                    }

                    if (this.nestedOperationsCalculator != null) {
                        this.nestedOperationsCalculator.CalculateNestedOperations(operation);
                    }

                    // ReSharper disable ConditionIsAlwaysTrueOrFalse
                    return (requestTyped.Attributes.Count != 0) || (!string.IsNullOrEmpty(requestTyped.Name)) || (!string.IsNullOrEmpty(requestTyped.ParentPath)) || (requestTyped.UpdatedRefAttributes.Count != 0) || (requestTyped.NestedOperations.Count != 0);
                    // ReSharper restore ConditionIsAlwaysTrueOrFalse

                case DeprovisionAction.Deprovision:
                    // Deprovision counts as work only if the action calculator added at least one
                    // attribute to the request.
                    this.deprovisionActionCalculator.CalcDeprovisionAction(operation);

                    // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                    return requestTyped.Attributes.Count != 0;

                // Delete needs no further calculation and always counts as work.
                case DeprovisionAction.Delete:
                    return true;

                // Any other action value yields no work.
                default:
                    return false;
            }
        }
    }
}
