/*
 * Nested-operation calculator for reverse-sync rule groups. It works on the root operation's
 * back-sync request and resolves objects from the root's source object through the group's object
 * rule. For each resolved object it creates an update operation paired with the root's target
 * object. The base class then applies the group's rule calculators and drops operations that have
 * no changes.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public class BackSyncNestedOperationsCalculator : TargetObjectRuleNestedOperationsCalculator
    {
        /// <summary>
        /// Source-side resolver, because objects in back-sync groups are found starting from the
        /// root's source object.
        /// </summary>
        private readonly IReferencesResolver sourceReferencesResolver;

        public BackSyncNestedOperationsCalculator(ObjectRule targetObjectRule, NestedOperationsDescriptor descriptor,
                                                AttributeRulesCalculator attributeRulesCalculator,
                                                ReferenceRulesCalculator referenceRulesCalculator,
                                                IOperationCalculatorHelper calculatorHelper, IOperationDetailsKeeper operationDetailsKeeper,
                                                IReferencesResolver sourceReferencesResolver)
            : base(targetObjectRule, descriptor, attributeRulesCalculator, referenceRulesCalculator, calculatorHelper, operationDetailsKeeper)
        {
            this.sourceReferencesResolver = sourceReferencesResolver;
        }

        /// <summary>
        /// A root without a back-sync request yields null here, and the base class then creates no
        /// nested operations for it.
        /// </summary>
        protected override Request GetRequest(IOperation rootOperation)
        {
            return rootOperation.BackSyncRequest;
        }

        /// <summary>
        /// Lazily yields one operation per resolved source object, each with a fresh update
        /// request. The update request goes in the fourth argument and null in the third, the
        /// reverse of the forward calculator.
        /// </summary>
        protected override IEnumerable<IOperation> CreateNestedOperations(IOperation rootOperation)
        {
            foreach (SystemEntry sourceObject in ResolveObjectsUtils.GetTargetObjects(targetObjectRule, rootOperation.SourceObject, sourceReferencesResolver))
            {
                yield return calculatorHelper.CreateOperation(sourceObject,
                                                       rootOperation.TargetObject,
                                                       null,
                                                       RequestFactory.CreateUpdateRequest(),
                                                       OperationType.Updating);
            }
        }
    }
}
