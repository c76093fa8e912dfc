/*
 * Derives an object's name from one or more name rules and hands the result to a subclass through
 * SetObjectName. With several rules, every non-empty result, deduplicated without regard to case,
 * becomes a candidate: the first is the name and the rest are alternatives. If any candidate
 * equals the existing target object's name, ignoring case, nothing is set. Subclasses decide how
 * the name and alternatives are written into the operation.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    using System;
    using System.Collections.Generic;

    using Torritix.QuickConnect.Common.Collections;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;


    public abstract class ObjectNameCalculator
    {
        readonly ValueGenerationRuleCollection nameGenerationRules;
        readonly ValueGenerationRuleCalculator ruleCalculator;

        
        public ObjectNameCalculator(ValueGenerationRuleCollection nameGenerationRules, ValueGenerationRuleCalculator ruleCalculator)
        {
            if (nameGenerationRules == null) {
                throw new ArgumentNullException("nameGenerationRules");
            }

            if (ruleCalculator == null) {
                throw new ArgumentNullException("ruleCalculator");
            }

            this.nameGenerationRules = nameGenerationRules;
            this.ruleCalculator = ruleCalculator;
        }


        /// <summary>
        /// Example: rules yielding "Ann", "ann" and "Ann2" with no target object give name "Ann"
        /// and alternative "Ann2", since the second is a case-insensitive duplicate.
        /// </summary>
        public virtual void CalcObjectName(IOperation operation)
        {
            // No rules means no name is set.
            if (this.nameGenerationRules.Count == 0) {
                return;
            }

            // A single rule takes a shorter path that does not skip empty results.
            if (this.nameGenerationRules.Count == 1) {
                this.CalcSingleObjectName(this.nameGenerationRules[0], operation);
                return;
            }

            // The ordered set keeps rule order, so the first rule that yields a value picks the
            // main name.
            var possibleObjectNames = new OrderedSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var rule in this.nameGenerationRules) {
                var possibleObjectName = this.ruleCalculator.CalcRuleSingleStringValue(rule, operation);
                if (!string.IsNullOrEmpty(possibleObjectName)) {
					// A match with the current target name ends the method at once, even when
					// earlier candidates were already collected and differ.
					if ((operation.TargetObject != null) && string.Equals(possibleObjectName, operation.TargetObject.Name, StringComparison.OrdinalIgnoreCase)) {
						// The CDU exists and its CN is up to date.
						return;
					}
					
                    possibleObjectNames.Add(possibleObjectName);
                }
            }

            // If every rule gave an empty result, SetObjectName is not called.
            if (possibleObjectNames.Count > 0) {
                var objectName = possibleObjectNames[0];
                IEnumerable<string> alternatives = EmptyArray<string>.Instance;
                if (possibleObjectNames.Count > 1) {
                    alternatives = possibleObjectNames.GetRange(1, possibleObjectNames.Count - 1);
                }

                this.SetObjectName(objectName, alternatives, operation);
            }
        }


        /// <summary>
        /// Sets the name whenever there is no target object or the name differs from it, ignoring
        /// case, so an empty or null result is passed on as well.
        /// </summary>
        void CalcSingleObjectName(ValueGenerationRule rule, IOperation operation)
        {
            // ReSharper disable once PossibleNullReferenceException
            var name = this.ruleCalculator.CalcRuleSingleStringValue(rule, operation);
			if (((operation.TargetObject == null) || !string.Equals(name, operation.TargetObject.Name, StringComparison.OrdinalIgnoreCase))) {
            	this.SetObjectName(name, EmptyArray<string>.Instance, operation);
			}
			
			// else the CDU exists and its CN is up to date.
        }


        /// <summary>
        /// Receives the chosen name and the alternatives in rule order; the alternatives are empty
        /// for a single rule or a single distinct candidate.
        /// </summary>
        protected abstract void SetObjectName(string name, IEnumerable<string> alternativeNames, IOperation operation);
    }
}
