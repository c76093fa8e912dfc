/*
 * Checks that an operation is a provision request with a source object and no target object yet,
 * then hands name calculation to the ObjectNameCalculator base; SetObjectName stores a name and
 * its alternatives on the provision request.
 */
using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Calculators
{
	public class ProvisionObjectNameCalculator
	: ObjectNameCalculator
	{
		public ProvisionObjectNameCalculator(ValueGenerationRuleCollection nameGenerationRules, ValueGenerationRuleCalculator ruleCalculator)
			: base(nameGenerationRules, ruleCalculator) {}

		protected override void SetObjectName(string name, System.Collections.Generic.IEnumerable<string> alternativeNames, IOperation operation)
		{
			ProvisionRequest request = operation.OperationRequest.AsProvisionRequest();
			request.Name = name;
			// Alternatives are appended to any names already in the list, without clearing or
			// removing duplicates.
			foreach (string name1 in alternativeNames)
			{
				request.AlternativeNames.Add(name1);
			}
		}

		public override void CalcObjectName(IOperation operation)
		{
			if (operation == null)
				throw new System.ArgumentNullException(nameof(operation));
			if (operation.OperationRequest == null)
				throw new System.InvalidOperationException("operation.OperationRequest is null");
			if (operation.OperationRequest.Type != RequestType.Provision)
				throw new System.InvalidOperationException("wrong operation.OperationRequest.Type");
			if (operation.SourceObject == null)
				throw new System.InvalidOperationException("operation.SourceObject is null");
			// Unlike the deprovision check, a target object that is already set is rejected here,
			// so only operations whose target is still null reach the base calculation.
			if (operation.TargetObject != null)
				throw new System.InvalidOperationException("operation.TargetObject is not null");
			base.CalcObjectName(operation);
		}
	}
}
