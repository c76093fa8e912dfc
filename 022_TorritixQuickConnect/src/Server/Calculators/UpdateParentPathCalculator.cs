/*
 * Computes the parent path for an update operation and writes it to the update request.
 * CalcParentPath requires an update request with both a source and a target object before
 * delegating to the base ParentPathCalculator.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public class UpdateParentPathCalculator : ParentPathCalculator
    {
        public UpdateParentPathCalculator(ContainerRule containerRule,
                                            IBrowse browser,
                                            ValueGenerationRuleCalculator ruleCalculator,
                                            IOperationCalculatorHelper operationCalculatorHelper)
            : base(containerRule, browser, ruleCalculator, operationCalculatorHelper)
        {
        }

        protected override void SetParentPath(string parentPath, IOperation operation)
        {
            // The path is assigned unconditionally, so a null or empty result overwrites any
            // ParentPath already on the request. The provision variant differs here, because it
            // can reject an empty path.
            operation.OperationRequest.AsUpdateRequest().ParentPath = parentPath;
        }

        [SuppressMessage("Microsoft.Contracts", "Requires-20-Evaluatable", Justification = "Checked for violations explicitly.")]
        public override void CalcParentPath(IOperation operation)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");
            if (operation.OperationRequest == null)
                throw new InvalidOperationException("operation.OperationRequest is null");
            if (operation.OperationRequest.Type != RequestType.Update)
                throw new InvalidOperationException("wrong operation.OperationRequest.Type");
            // Both objects are required here, whereas deprovision needs only the target and
            // provision forbids a target.
            if (operation.SourceObject == null)
                throw new InvalidOperationException("operation.SourceObject is null");
            if (operation.TargetObject == null)
                throw new InvalidOperationException("operation.TargetObject is null");

            base.CalcParentPath(operation);
        }
   }

}
