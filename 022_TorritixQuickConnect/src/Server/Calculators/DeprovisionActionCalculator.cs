/*
 * Marks the target object of a deprovision operation as deprovisioned by adding a Boolean Replace
 * modification, set to true, on the attribute configured for that object's type. Nothing is added
 * if the status calculator, built from the same configuration, already reports the object as
 * deprovisioned, or if the type has no entry.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Calculators
{
	public class DeprovisionActionCalculator
	{
		private readonly DeprovisionStatusCalculator statusCalculator;
		private readonly IDictionary<string, DeprovisionConfigurationEntry> configuration;

		public DeprovisionActionCalculator(IDictionary<string, DeprovisionConfigurationEntry> configuration)
		{
			if (configuration == null)
			{
				throw new ArgumentNullException("configuration");
			}

			this.statusCalculator = new DeprovisionStatusCalculator(configuration);
			this.configuration = configuration;
		}

		/// <summary>
		/// Requires a non-null operation whose request is a Deprovision request, or it throws;
		/// TargetObject is read without a check, so it must be set.
		/// </summary>
		public void CalcDeprovisionAction(IOperation operation)
		{
			if (operation == null)
			{
				throw new ArgumentNullException("operation");
			}
			if (operation.OperationRequest == null)
			{
				throw new InvalidOperationException("operation.OperationRequest is null");
			}
			if (operation.OperationRequest.Type != RequestType.Deprovision)
			{
				throw new InvalidOperationException("wrong operation.OperationRequest.Type");
			}

			DeprovisionConfigurationEntry deprovisionAttribute;
			// Example: a type configured with deprovision attribute X whose object is not yet
			// deprovisioned gets X = true appended to the deprovision request's attributes.
			if (!statusCalculator.IsDeprovisioned(operation.TargetObject) && configuration.TryGetValue(operation.TargetObject.ObjectType, out deprovisionAttribute))
			{
				var deprovisionRequest = operation.OperationRequest.AsDeprovisionRequest();
				deprovisionRequest.Attributes.Add(new UnifiedConnectorModel.QcAttributeModification(
					deprovisionAttribute.DeprovisionAttr,
					UnifiedConnectorModel.QcAttributeType.Boolean,
					new bool[] { true },
					UnifiedConnectorModel.QcAttributeOperation.Replace));
			}
		}
	}
}
