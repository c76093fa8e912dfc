/*
 * Fills in the object name and alternative names of an update request. CalcObjectName checks that
 * the operation is an update with both a source and a target object before running the base name
 * calculation. SetObjectName writes the chosen name and its alternatives into the request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;

namespace Torritix.QuickConnect.Server.Calculators
{
    public class UpdateObjectNameCalculator : ObjectNameCalculator
    {
        public UpdateObjectNameCalculator(ValueGenerationRuleCollection nameGenerationRules, ValueGenerationRuleCalculator ruleCalculator)
            : base(nameGenerationRules, ruleCalculator)
        {
        }

        protected override void SetObjectName(string name, IEnumerable<string> alternativeNames, IOperation operation)
        {
            UpdateRequest updateRequest = operation.OperationRequest.AsUpdateRequest();

            updateRequest.Name = name;

            // Alternative names are appended to the request's existing collection rather than
            // replacing it, and duplicates are not filtered out. A null alternativeNames would
            // make the foreach throw.
            foreach (var alternativeName in alternativeNames)
            {
                updateRequest.AlternativeNames.Add(alternativeName);
            }
        }

        [SuppressMessage("Microsoft.Contracts", "Requires-0-Evaluatable", Justification = "code is checked for violations explicitly")]
        public override void CalcObjectName(IOperation operation)
        {
            // Each check guards the next dereference, so OperationRequest is tested for null
            // before its Type is read.
            if (operation == null)
                throw new ArgumentNullException("operation");
            if (operation.OperationRequest == null)
                throw new InvalidOperationException("operation.OperationRequest is null");
            if (operation.OperationRequest.Type != RequestType.Update)
                throw new InvalidOperationException("wrong operation.OperationRequest.Type");
            if (operation.SourceObject == null)
                throw new InvalidOperationException("operation.SourceObject is null");
            if (operation.TargetObject == null)
                throw new InvalidOperationException("operation.TargetObject is null");

            base.CalcObjectName(operation);
        }
    }
}
