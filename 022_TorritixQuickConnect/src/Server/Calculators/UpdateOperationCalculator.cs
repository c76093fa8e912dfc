/*
 * Builds an update calculator for one pair of source and target object types from the update sync
 * settings. The wiring is like the provision calculator: one shared rule calculator, one attribute
 * loader and two reference resolvers feed optional sub-calculators, which are created only when
 * their settings are non-empty. There is no password or account control step, and the object type
 * is not written into the request. MeetCriteria applies scope and then the filter.
 * InternalCalculateOperation runs the sub-calculators that exist and reports whether the resulting
 * update request holds any change.
 */
using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Extensions;

namespace Torritix.QuickConnect.Server.Calculators
{
    /// <summary>
    /// The calculator that deals with the Update operation.
    /// </summary>
    public class UpdateOperationCalculator : OperationCalculator
    {
        #region Private members

        /// <summary>
        /// Scope and filter are always set. Each of the other fields stays null when the settings
        /// give it nothing to do, and InternalCalculateOperation skips a null one.
        /// </summary>
        private readonly ScopeCalculator scopeCalculator;
        private readonly FilterCalculator filterCalculator;
        private readonly ParentPathCalculator parentPathCalculator;
        private readonly ObjectNameCalculator objectNameCalculator;
        private readonly AttributeRulesCalculator attributeRulesCalculator;
        private readonly ReferenceRulesCalculator referenceRulesCalculator;
        private readonly NestedOperationsCalculator nestedOperationsCalculator;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateOperationCalculator"/> class.
        /// </summary>
        /// <param name="syncSettings">The synchronization settings.</param>
        /// <param name="sourceConnectionContext">The context of the source connection.</param>
        /// <param name="targetConnectionContext">The context of the target connection.</param>
        /// <param name="sourceObjectType">The type of the source object.</param>
        /// <param name="targetObjectType">The type of the target object.</param>
        /// <param name="extensionCommandProcessor">The command processor.</param>
        /// <param name="operationCalculatorHelper">The object that contains frequently used functions.</param>
        /// <param name="operationDetailsKeeper">The object that keeps operation calculation details.</param>
        public UpdateOperationCalculator(UpdateSyncSettings syncSettings, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, 
            string sourceObjectType, string targetObjectType, QcExtensionCommandProcessor extensionCommandProcessor, IOperationCalculatorHelper operationCalculatorHelper,
            IOperationDetailsKeeper operationDetailsKeeper)
        {
            #region Parameters Validation
            if (syncSettings == null)
            {
                throw new ArgumentNullException("syncSettings");
            }

            if (sourceConnectionContext == null)
            {
                throw new ArgumentNullException("sourceConnectionContext");
            }

            if (targetConnectionContext == null)
            {
                throw new ArgumentNullException("targetConnectionContext");
            }

            if (extensionCommandProcessor == null)
            {
                throw new ArgumentNullException("extensionCommandProcessor");
            }
            #endregion

            // Shared by the filter, parent path and name calculators, so their rules are evaluated
            // against the same pair of connection contexts.
            var ruleCalculator = new ValueGenerationRuleCalculator(extensionCommandProcessor, sourceConnectionContext, targetConnectionContext);
            var sourceObjectAttributes = sourceConnectionContext.UsedSchemaProvider.GetAttributes(sourceObjectType);
            var targetObjectAttributes = targetConnectionContext.UsedSchemaProvider.GetAttributes(targetObjectType);

            // The loader sees all UpdateRules, including nested-operation and reference rules, and
            // both resolvers share it.
            var attrLoader = new AttributesToLoadCalculator(sourceConnectionContext, targetConnectionContext,
                sourceObjectType, targetObjectType, syncSettings.UpdateRules);
            var sourceReferencesResolver = new SourceReferencesResolver(operationCalculatorHelper, attrLoader);
            var targetReferencesResolver = new TargetReferencesResolver(operationCalculatorHelper, attrLoader);

            // If UpdateFromContainers is empty, every source object is in scope. Otherwise the
            // containers are resolved once, here, on the source connector.
            scopeCalculator = new ScopeCalculator(syncSettings.UpdateFromContainers, sourceConnectionContext.Connector);
            filterCalculator = new FilterCalculator(syncSettings.UpdateCondition, ruleCalculator, sourceConnectionContext.Connection.UniqueIdAttributes);

            // SetParentPath is called only when there is no target object or the computed path
            // differs, ignoring case, from the target's current ParentPath.
            if (syncSettings.TargetContainer != null)
            {
                parentPathCalculator = new UpdateParentPathCalculator(syncSettings.TargetContainer,
                    targetConnectionContext.Connector, ruleCalculator, operationCalculatorHelper);
            }

            if (syncSettings.NameGenerationRules.Count != 0)
            {
                objectNameCalculator = new UpdateObjectNameCalculator(syncSettings.NameGenerationRules,
                    ruleCalculator);
            }

            // Nested-operation rules are handled apart from the rest. The remaining update rules
            // are split below, using both schemas, into attribute rules and reference rules, so
            // each rule reaches only one calculator.
            var updateRules = syncSettings.UpdateRules
                .ExceptNestedOperationsRules();
            var nestedOperationsRules = syncSettings.UpdateRules.NestedOperationsRules();
            if (nestedOperationsRules.Count != 0)
            {
                nestedOperationsCalculator = new NestedOperationsCalculator(nestedOperationsRules,
                    sourceConnectionContext, targetConnectionContext, sourceObjectType, targetObjectType, sourceReferencesResolver,
                    targetReferencesResolver, extensionCommandProcessor, operationCalculatorHelper, operationDetailsKeeper);
            }
            var attrRules = updateRules.ExceptReferenceRules(sourceObjectType,
                sourceConnectionContext.UsedSchemaProvider, targetObjectType, targetConnectionContext.UsedSchemaProvider);
            if (attrRules.Count != 0)
            {
                attributeRulesCalculator = new AttributeRulesCalculator(attrRules, sourceObjectAttributes, 
                    targetObjectAttributes, extensionCommandProcessor, sourceReferencesResolver, targetReferencesResolver,
                    sourceConnectionContext, targetConnectionContext, operationCalculatorHelper.MergeStorage);
            }
            var refRules = updateRules.ReferenceRules(sourceObjectType,
                sourceConnectionContext.UsedSchemaProvider, targetObjectType, targetConnectionContext.UsedSchemaProvider);
            if (refRules.Count != 0)
            {
                referenceRulesCalculator = new ReferenceRulesCalculator(refRules, sourceObjectAttributes, targetObjectAttributes, 
                    sourceReferencesResolver, targetReferencesResolver, operationDetailsKeeper);
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Defines whether a specified operation meets criteria.
        /// </summary>
        protected override bool MeetCriteria(IOperation operation)
        {
            // The filter runs only when the source object is in scope. MeetScope throws if
            // SourceObject is null.
            return scopeCalculator.MeetScope(operation.SourceObject) && filterCalculator.MeetFilter(operation);
        }

        /// <summary>
        /// Contains the real logic of calculation.
        /// </summary>
        protected override bool InternalCalculateOperation(IOperation operation)
        {
            // The sub-calculators run in this fixed order on the same operation. Only after all of
            // them have run is the request inspected.
            if (parentPathCalculator != null)
            {
                parentPathCalculator.CalcParentPath(operation);
            }

            if (objectNameCalculator != null)
            {
                objectNameCalculator.CalcObjectName(operation);
            }

            if (attributeRulesCalculator != null)
            {
                attributeRulesCalculator.CalcAttributeRules(operation);
            }

            if (referenceRulesCalculator != null)
            {
                referenceRulesCalculator.CalcReferenceRules(operation);
            }

            if (nestedOperationsCalculator != null)
            {
                nestedOperationsCalculator.CalculateNestedOperations(operation);
            }
            // The result is true only if at least one of five parts of the update request is
            // non-empty. For example, if attributes, name, parent path, updated references and
            // nested operations are all empty, it returns false. If only a new name is set, it
            // returns true.
            var request = operation.OperationRequest.AsUpdateRequest();
            return request.Attributes.Count != 0 || !string.IsNullOrEmpty(request.Name) ||
                   !string.IsNullOrEmpty(request.ParentPath) || request.UpdatedRefAttributes.Count != 0 || request.NestedOperations.Count != 0;
        }

        #endregion
    }
}
