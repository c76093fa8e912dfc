/*
 * Checks that an operation is a deprovision request with a target object, then hands name
 * calculation to the ObjectNameCalculator base; SetObjectName stores a name and its alternatives
 * on the deprovision request.
 */
using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Calculators
{
	public class DeprovisionObjectNameCalculator
	: ObjectNameCalculator
	{
		public DeprovisionObjectNameCalculator(ValueGenerationRuleCollection nameGenerationRules, ValueGenerationRuleCalculator ruleCalculator)
			: base(nameGenerationRules, ruleCalculator) {}

		protected override void SetObjectName(string name, System.Collections.Generic.IEnumerable<string> alternativeNames, IOperation operation)
		{
			DeprovisionRequest request = operation.OperationRequest.AsDeprovisionRequest();
			request.Name = name;
			// Alternatives are appended to whatever the list already holds; nothing is cleared or
			// deduplicated here.
			foreach (string name1 in alternativeNames)
			{
				request.AlternativeNames.Add(name1);
			}
		}

		public override void CalcObjectName(IOperation operation)
		{
			if (operation == null)
				throw new System.ArgumentNullException(nameof(operation));
			// The request is null-checked before its Type is read, so a missing request raises
			// InvalidOperationException rather than NullReferenceException.
			if (operation.OperationRequest == null)
				throw new System.InvalidOperationException("operation.OperationRequest is null");
			if (operation.OperationRequest.Type != RequestType.Deprovision)
				throw new System.InvalidOperationException("wrong operation.OperationRequest.Type");
			if (operation.TargetObject == null)
				throw new System.InvalidOperationException("operation.TargetObject is null");
			base.CalcObjectName(operation);
		}
	}
}
