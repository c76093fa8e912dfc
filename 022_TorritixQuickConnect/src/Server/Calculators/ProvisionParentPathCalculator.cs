/*
 * Computes the parent path for a provision operation. CalcParentPath first confirms that the
 * operation is a provision with a source object and no target object yet, then hands off to the
 * base calculation. SetParentPath stores the result on the provision request, but refuses an empty
 * path when the inherited value rule is a plain string value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public class ProvisionParentPathCalculator : ParentPathCalculator
    {
        public ProvisionParentPathCalculator(ContainerRule containerRule,
                                                IBrowse browser,
                                                ValueGenerationRuleCalculator ruleCalculator,
                                                IOperationCalculatorHelper operationCalculatorHelper)
            : base(containerRule, browser, ruleCalculator, operationCalculatorHelper)
        {
        }

        protected override void SetParentPath(string parentPath, IOperation operation)
        {
            // A null or empty path is rejected only when the inherited valueRule exists and is of
            // StringValue type, and it is reported as the object type not being mapped to any
            // connector container. For other rule types, or a null rule, the empty path is still
            // stored below.
            if (string.IsNullOrEmpty(parentPath))
            {
                if (valueRule!=null && valueRule.RuleType==ValueGenerationRuleType.StringValue)
                {
                    throw new QcServiceException(Strings.ObjectTypeNotMappedToAnyConnectorContainer);
                }
            }
            operation.OperationRequest.AsProvisionRequest().ParentPath = parentPath;
        }

        [SuppressMessage("Microsoft.Contracts", "Requires-20-Evaluatable", Justification = "Checked for violations explicitly.")]
        public override void CalcParentPath(IOperation operation)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");
            if (operation.OperationRequest == null)
                throw new InvalidOperationException("operation.OperationRequest is null");
            if (operation.OperationRequest.Type != RequestType.Provision)
                throw new InvalidOperationException("wrong operation.OperationRequest.Type");
            if (operation.SourceObject == null)
                throw new InvalidOperationException("operation.SourceObject is null");
            // A non-null TargetObject fails here, so the path is computed only for an operation
            // that has no target object yet.
            if (operation.TargetObject != null)
                throw new InvalidOperationException("operation.TargetObject is not null");

            base.CalcParentPath(operation);
        }
    }
}
