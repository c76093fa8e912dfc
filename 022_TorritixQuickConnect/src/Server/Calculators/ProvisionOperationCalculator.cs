/*
 * Builds a provision calculator for one pair of source and target object types from the provision
 * sync settings, then uses it to fill the provision request of each operation. The constructor
 * creates one rule calculator, one attribute loader and two reference resolvers, and passes them
 * to every sub-calculator that needs them. Each optional sub-calculator is created only when the
 * settings give it something to do. A null field means that step is skipped. MeetCriteria decides
 * whether an operation is in scope and passes the filter. InternalCalculateOperation sets the
 * request's object type, runs the sub-calculators that exist in a fixed order, and always returns
 * true.
 */
using System;

using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Extensions;

namespace Torritix.QuickConnect.Server.Calculators
{
    /// <summary>
    /// The calculator that deals with the Provision operation.
    /// </summary>
    public class ProvisionOperationCalculator : OperationCalculator
    {

        /// <summary>
        /// Written into every provision request. The source object type is only used while the
        /// sub-calculators are being built.
        /// </summary>
        private readonly string targetObjectType;
        private readonly ScopeCalculator scopeCalculator;
        private readonly FilterCalculator filterCalculator;
        private readonly ParentPathCalculator parentPathCalculator;
        private readonly ObjectNameCalculator objectNameCalculator;
        private readonly AttributeRulesCalculator attributeRulesCalculator;
        private readonly ReferenceRulesCalculator referenceRulesCalculator;
        private readonly InitialPasswordCalculator initialPasswordCalculator;
        private readonly AccountControlCalculator accountControlCalculator;
        private readonly NestedOperationsCalculator nestedOperationsCalculator;

        #region Constructor
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionOperationCalculator"/> class.
        /// </summary>
        /// <param name="syncSettings">The synchronization settings.</param>
        /// <param name="sourceConnectionContext">The context of the source connection.</param>
        /// <param name="targetConnectionContext">The context of the target connection.</param>
        /// <param name="sourceObjectType">The type of the source object.</param>
        /// <param name="targetObjectType">The type of the target object.</param>
        /// <param name="extensionCommandProcessor">The command processor.</param>
        /// <param name="operationCalculatorHelper">The object that contains frequently used functions.</param>
        ///  <param name="operationDetailsKeeper">The object that keeps operation calculation details.</param>
        public ProvisionOperationCalculator(ProvisionSyncSettings syncSettings, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext,
            string sourceObjectType, string targetObjectType, QcExtensionCommandProcessor extensionCommandProcessor, 
            IOperationCalculatorHelper operationCalculatorHelper, IOperationDetailsKeeper operationDetailsKeeper)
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

            // This one rule calculator is shared by the filter, parent path, name and initial
            // password calculators, so all their value generation rules are evaluated against the
            // same source and target connection contexts.
            var ruleCalculator = new ValueGenerationRuleCalculator(extensionCommandProcessor, sourceConnectionContext, targetConnectionContext);
            // The attribute loader is built from the whole InitialPopulationRules collection,
            // before nested-operation and reference rules are split off. Both reference resolvers
            // share it.
            var attrLoader = new AttributesToLoadCalculator(sourceConnectionContext, targetConnectionContext,
                sourceObjectType, targetObjectType, syncSettings.InitialPopulationRules);
            var sourceObjectAttributes = sourceConnectionContext.UsedSchemaProvider.GetAttributes(sourceObjectType);
            var targetObjectAttributes = targetConnectionContext.UsedSchemaProvider.GetAttributes(targetObjectType);
            var sourceReferencesResolver = new SourceReferencesResolver(operationCalculatorHelper, attrLoader);
            var targetReferencesResolver = new TargetReferencesResolver(operationCalculatorHelper, attrLoader);

            this.targetObjectType = targetObjectType;
            // If ProvisionFromContainers is empty, MeetScope accepts every source object.
            // Otherwise each listed container id is looked up once, here, on the source connector,
            // and a source object passes only if one of those containers is its parent.
            scopeCalculator = new ScopeCalculator(syncSettings.ProvisionFromContainers, sourceConnectionContext.Connector);
            filterCalculator = new FilterCalculator(syncSettings.ProvisionCondition, ruleCalculator, sourceConnectionContext.Connection.UniqueIdAttributes);

            // If the target container is fixed, its lookup on the target connector happens once,
            // in the ParentPathCalculator constructor. Later, SetParentPath is called only when
            // there is no target object or the computed path differs, ignoring case, from the
            // target's current ParentPath.
            if (syncSettings.TargetContainer != null)
            {
                parentPathCalculator = new ProvisionParentPathCalculator(syncSettings.TargetContainer,
                    targetConnectionContext.Connector, ruleCalculator, operationCalculatorHelper);
            }

            // Without name generation rules, nothing in this calculator sets the object name.
            if (syncSettings.NameGenerationRules.Count != 0)
            {
                objectNameCalculator = new ProvisionObjectNameCalculator(syncSettings.NameGenerationRules, 
                    ruleCalculator);
            }

            // The initial population rules are split so each rule reaches only one calculator.
            // Nested-operation rules go to NestedOperationsCalculator. The remaining rules are
            // split below, using both schemas, into plain attribute rules and reference rules.
            var generationRules = syncSettings.InitialPopulationRules.ExceptNestedOperationsRules();
            var nestedOperationsRules = syncSettings.InitialPopulationRules.NestedOperationsRules();
            if (nestedOperationsRules.Count != 0)
            {
                nestedOperationsCalculator = new NestedOperationsCalculator( nestedOperationsRules,
                    sourceConnectionContext, targetConnectionContext, sourceObjectType, targetObjectType, sourceReferencesResolver,
                    targetReferencesResolver, extensionCommandProcessor, 
                    operationCalculatorHelper, operationDetailsKeeper);
            }

            // This and the ReferenceRules call below take the same arguments, so they divide one
            // rule set into two parts.
            var attrRules = generationRules.ExceptReferenceRules(sourceObjectType,
                sourceConnectionContext.UsedSchemaProvider, targetObjectType, targetConnectionContext.UsedSchemaProvider);
            if (attrRules.Count != 0)
            {
                attributeRulesCalculator = new AttributeRulesCalculator( attrRules, sourceObjectAttributes,
                    targetObjectAttributes, extensionCommandProcessor, sourceReferencesResolver, 
                     targetReferencesResolver, sourceConnectionContext, 
                     targetConnectionContext, operationCalculatorHelper.MergeStorage);
            }
            var refRules = generationRules.ReferenceRules(sourceObjectType,
                sourceConnectionContext.UsedSchemaProvider, targetObjectType, targetConnectionContext.UsedSchemaProvider);
            if (refRules.Count != 0)
            {
                referenceRulesCalculator = new ReferenceRulesCalculator(refRules,
                    sourceObjectAttributes, targetObjectAttributes, 
                    sourceReferencesResolver, targetReferencesResolver, operationDetailsKeeper);
            }
            // An initial password calculator needs all three of these: an InitialPasswordRule, a
            // password configuration entry for the target type in the target connector config, and
            // a non-empty PwdAttr. For example, if a rule is set but PwdAttr is empty, no initial
            // password is computed.
            PasswordConfigurationEntry passwordConfiguration;
            if (syncSettings.InitialPasswordRule != null &&
                targetConnectionContext.ConnectorConfig.PasswordsConfiguration.
                TryGetValue(targetObjectType, out passwordConfiguration) &&
                !string.IsNullOrEmpty(passwordConfiguration.PwdAttr))
            {
                initialPasswordCalculator = new InitialPasswordCalculator(
                    syncSettings.InitialPasswordRule, passwordConfiguration.PwdAttr,
                    ruleCalculator);
            }
            AccountControlConfigurationEntry accountControlConfiguration;
            // The account control calculator is created whenever the target connector config has
            // an entry for the target type. Whether syncSettings.AccountControl holds a value is
            // not checked here; it is passed on as it is.
            if (targetConnectionContext.ConnectorConfig.AccountControlConfiguration.TryGetValue(targetObjectType, out accountControlConfiguration))
            {
               accountControlCalculator = new AccountControlCalculator(syncSettings.AccountControl, accountControlConfiguration);
            }
         }
        #endregion

        #region Overrides

        /// <summary>
        /// Defines whether a specified operation meets criteria.
        /// </summary>
        protected override bool MeetCriteria(IOperation operation)
        {
            // Scope is checked first. Because && stops at the first false, the filter's rule
            // evaluation runs only for objects that are in scope. MeetScope throws if SourceObject
            // is null.
            return scopeCalculator.MeetScope(operation.SourceObject) && filterCalculator.MeetFilter(operation);
        }

        /// <summary>
        /// Contains the real logic of calculation.
        /// </summary>
        protected override bool InternalCalculateOperation(IOperation operation)
        {
            // The request is stamped with the target object type before any sub-calculator runs on
            // the operation.
            var request = operation.OperationRequest.AsProvisionRequest();
            request.ObjectType = targetObjectType;

            // The sub-calculators run in this fixed order on the same operation: parent path,
            // name, password, account control, attributes, references, and nested operations last.
            if (parentPathCalculator != null)
            {
                parentPathCalculator.CalcParentPath(operation);
            }

            if (objectNameCalculator != null)
            {
                objectNameCalculator.CalcObjectName(operation);
            }

            if (initialPasswordCalculator != null)
            {
                initialPasswordCalculator.CalcInitialPassword(operation);
            }
            if (accountControlCalculator != null)
            {
                accountControlCalculator.CalcAccountControl(operation);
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

            // A provision is always reported as calculated. This differs from the update
            // calculator, whose result depends on whether the request carries any change.
            return true;
        }
        #endregion
    }
}
