/*
 * Computes the parent path for a deprovision operation by validating the operation and then
 * delegating to the shared ParentPathCalculator logic. SetParentPath writes a path into the
 * deprovision request, so the operation's request is changed in place.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public class DeprovisionParentPathCalculator : ParentPathCalculator
    {
        public DeprovisionParentPathCalculator(ContainerRule containerRule,
                                                IBrowse browser,
                                                ValueGenerationRuleCalculator ruleCalculator,
                                                IOperationCalculatorHelper operationCalculatorHelper)
            : base(containerRule, browser, ruleCalculator, operationCalculatorHelper)
        {
        }

        protected override void SetParentPath(string parentPath, IOperation operation)
        {
            // No null or empty check is made here, so whatever path arrives, including null, is
            // stored on the request as it is.
            operation.OperationRequest.AsDeprovisionRequest().ParentPath = parentPath;
        }

        [SuppressMessage("Microsoft.Contracts", "Requires-20-Evaluatable", Justification = "Checked for violations explicitly.")]
        public override void CalcParentPath(IOperation operation)
        {
            // Checks run from the outer to the inner objects, so each dereference follows its own
            // null test. Only TargetObject is required, and SourceObject is not checked at all.
            if (operation == null)
                throw new ArgumentNullException("operation");
            if (operation.OperationRequest == null)
                throw new InvalidOperationException("operation.OperationRequest is null");
            if (operation.OperationRequest.Type != RequestType.Deprovision)
                throw new InvalidOperationException("wrong operation.OperationRequest.Type");
            if (operation.TargetObject == null)
                throw new InvalidOperationException("operation.TargetObject is null");

            base.CalcParentPath(operation);
        }
    }
}
