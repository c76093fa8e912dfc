/*
 * Shared driver for one object-rule group. For a root operation it takes the subclass's request
 * for that direction and lazily builds nested operations through the subclass. It runs the
 * attribute and reference calculators on each operation and drops operations with no changes. If
 * any remain, it stores them under the descriptor cookie, sets the descriptor's display name and
 * appends the descriptor to the root request's nested-operation list. One descriptor instance is
 * built per group and is reused for every root operation.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public abstract class TargetObjectRuleNestedOperationsCalculator
    {
        protected readonly ObjectRule targetObjectRule;
        protected readonly IOperationCalculatorHelper calculatorHelper;

        private readonly NestedOperationsDescriptor descriptor;

        private readonly AttributeRulesCalculator attributeRulesCalculator;
        private readonly ReferenceRulesCalculator referenceRulesCalculator;

        private readonly IOperationDetailsKeeper operationDetailsKeeper;

        public TargetObjectRuleNestedOperationsCalculator(ObjectRule targetObjectRule, NestedOperationsDescriptor descriptor,
                                                          AttributeRulesCalculator attributeRulesCalculator,
                                                          ReferenceRulesCalculator referenceRulesCalculator,
                                                          IOperationCalculatorHelper calculatorHelper, IOperationDetailsKeeper operationDetailsKeeper)
        {
            this.targetObjectRule = targetObjectRule;
            this.descriptor = descriptor;
            this.attributeRulesCalculator = attributeRulesCalculator;
            this.referenceRulesCalculator = referenceRulesCalculator;
            this.calculatorHelper = calculatorHelper;
            this.operationDetailsKeeper = operationDetailsKeeper;
        }

        public void CalculateNestedOperations(IOperation rootOperation)
        {
            Request rootRequest = GetRequest(rootOperation);
            // A root with no request in this direction gets no nested operations, and the subclass
            // is never asked to create any.
            if (rootRequest == null)
            {
                return;
            }

            IEnumerable<IOperation> calculatedNestedOperations = GetCalculatedNestedOperations(rootOperation, descriptor);
            // Wrapping the lazy sequence allows an emptiness test before anything is stored; the
            // wrapper is disposed when the block ends.
            using (var nestedOperations = new EmptyCheckEnumerable<IOperation>(calculatedNestedOperations))
            {
                if (!nestedOperations.IsEmpty)
                {
                    operationDetailsKeeper.KeepNestedOperations(rootOperation, descriptor.Cookie, nestedOperations);
                    // OperationsCount is set only when the sequence has been fully enumerated, so
                    // the value the display name reads depends on how far KeepNestedOperations has
                    // enumerated.
                    CreateNestedOperationsDescriptorDisplayName(descriptor);

                    // Provision and Update requests use their own lists; any other request type is
                    // handled as a deprovision request.
                    IList<NestedOperationsDescriptor> nestedOperationsDescriptors = rootRequest.Type == RequestType.Provision ? rootRequest.AsProvisionRequest().NestedOperations :
                                                                                    rootRequest.Type == RequestType.Update ? rootRequest.AsUpdateRequest().NestedOperations :
                                                                                    rootRequest.AsDeprovisionRequest().NestedOperations;

                    nestedOperationsDescriptors.Add(descriptor);
                }
            }
        }

        protected abstract Request GetRequest(IOperation operation);

        protected abstract IEnumerable<IOperation> CreateNestedOperations(IOperation rootOperation);

        /// <summary>
        /// A referenced-object rule on "manager" with OperationsCount 3 gives "Updated manager
        /// objects"; a count of 0 or 1 gives "object". Other rule types leave DisplayName
        /// unchanged.
        /// </summary>
        private void CreateNestedOperationsDescriptorDisplayName(NestedOperationsDescriptor descriptor)
        {
            if (targetObjectRule.RuleType == ObjectRuleType.ReferencedObject)
            {
                ReferencedObjectRule referencedObjectRule = targetObjectRule.AsReferencedObjectRule;

                descriptor.DisplayName = string.Format("Updated {0} {1}", referencedObjectRule.ReferenceAttribute, descriptor.OperationsCount > 1 ? "objects" : "object");
            }
            else if (targetObjectRule.RuleType == ObjectRuleType.ParentContainer)
            {
                descriptor.DisplayName = "Updated parent object";
            }
        }

        /// <summary>
        /// Iterator method: nothing runs until enumeration starts, and each step calls the
        /// subclass's CreateNestedOperations lazily.
        /// </summary>
        private IEnumerable<IOperation> GetCalculatedNestedOperations(IOperation rootOperation, NestedOperationsDescriptor descriptor)
        {
            var nestedOperationsCount = 0;
            foreach (IOperation nestedOperation in CreateNestedOperations(rootOperation))
            {
                // A null calculator means the group had no rules of that kind.
                if (attributeRulesCalculator != null)
                {
                    attributeRulesCalculator.CalcAttributeRules(nestedOperation);
                }
                if (referenceRulesCalculator != null)
                {
                    referenceRulesCalculator.CalcReferenceRules(nestedOperation);
                }
                // The cast to an update request relies on both subclasses creating nested
                // operations with update requests in the slot that GetRequest reads.
                UpdateRequest request = GetRequest(nestedOperation).AsUpdateRequest();

                // Check for empty changes
                if ((request.Attributes.Count == 0)
                    && string.IsNullOrEmpty(request.Name)
                    && string.IsNullOrEmpty(request.ParentPath)
                    && (request.UpdatedRefAttributes.Count == 0))
                {
                    // Skipped operations are neither counted nor passed on to the keeper.
                    continue;
                }

                yield return nestedOperation;
                nestedOperationsCount++;
            }
            // This line is reached only when the enumeration runs to the end; a partial
            // enumeration leaves the previous count on the shared descriptor.
            descriptor.OperationsCount = nestedOperationsCount;
        }
    }
}
