/*
 * Nested-operation calculator for forward rule groups. It works on the root operation's operation
 * request and resolves objects from the root's target object through the group's object rule. For
 * each resolved object it creates an update operation paired with the root's source object. The
 * base class applies the rule calculators and filters out operations that have no changes.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public class ForwardNestedOperationsCalculator : TargetObjectRuleNestedOperationsCalculator
    {
        /// <summary>
        /// Target-side resolver, because objects in forward groups are found starting from the
        /// root's target object.
        /// </summary>
        private readonly IReferencesResolver targetReferencesResolver;

        public ForwardNestedOperationsCalculator(ObjectRule targetObjectRule, NestedOperationsDescriptor descriptor,
                                                AttributeRulesCalculator attributeRulesCalculator,
                                                ReferenceRulesCalculator referenceRulesCalculator,
                                                IOperationCalculatorHelper calculatorHelper, IOperationDetailsKeeper operationDetailsKeeper,
                                                IReferencesResolver targetReferencesResolver)
            : base(targetObjectRule, descriptor, attributeRulesCalculator, referenceRulesCalculator, calculatorHelper, operationDetailsKeeper)
        {
            this.targetReferencesResolver = targetReferencesResolver;
        }

        /// <summary>
        /// A root without an operation request yields null here, so the base class skips it.
        /// </summary>
        protected override Request GetRequest(IOperation rootOperation)
        {
            return rootOperation.OperationRequest;
        }

        /// <summary>
        /// Lazily yields one operation per resolved target object. A fresh update request goes in
        /// the third argument and null in the fourth.
        /// </summary>
        protected override IEnumerable<IOperation> CreateNestedOperations(IOperation rootOperation)
        {
            foreach (SystemEntry targetObject in ResolveObjectsUtils.GetTargetObjects(targetObjectRule, rootOperation.TargetObject, targetReferencesResolver))
            {
                yield return calculatorHelper.CreateOperation(
                    rootOperation.SourceObject,
                    targetObject,
                    RequestFactory.CreateUpdateRequest(),
                    null,
                    OperationType.Updating);
            }
        }
    }
}
