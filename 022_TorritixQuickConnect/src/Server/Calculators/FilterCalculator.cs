/*
 * Decides whether an entry or an operation passes a filter made of explicitly included and
 * excluded anchors plus a list of sub-filters. The sub-filters are ORed together and the
 * conditions inside each sub-filter are ANDed. Each condition computes one or more string values
 * from its source rule and compares them with the condition value, ignoring case. The entry and
 * operation overloads follow the same steps and differ only in what the rule values are computed
 * from.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.Server.Extensions;
    using Torritix.QuickConnect.UnifiedConnectorModel;


    public class FilterCalculator
    {
        readonly Filter filter;
        readonly ValueGenerationRuleCalculator ruleCalculator;
        readonly QcAttributeNameCollection uniqueIdAttributes;


        /// <summary>
        /// Builds its own value-rule calculator from the extension processor and the two connection
        /// contexts, then hands over to the main constructor.
        /// </summary>
        public FilterCalculator(
            Filter filter,
            QcExtensionCommandProcessor extensionCommandProcessor,
            QcAttributeNameCollection uniqueIdAttributes,
            ConnectionContext sourceConnectionContext,
            ConnectionContext targetConnectionContext)
            : this(
                filter,
                new ValueGenerationRuleCalculator(extensionCommandProcessor, sourceConnectionContext, targetConnectionContext),
                uniqueIdAttributes)
        {
        }


        /// <summary>
        /// For filters of one connection, without source or target connection contexts.
        /// </summary>
        public FilterCalculator(
            Filter filter,
            QcExtensionCommandProcessor extensionCommandProcessor,
            QcAttributeNameCollection uniqueIdAttributes)
            : this(filter, extensionCommandProcessor, uniqueIdAttributes, null, null)
        {
        }


        /// <summary>
        /// The filter and rule calculator are required; uniqueIdAttributes may be null, and then
        /// the anchor lists are never consulted.
        /// </summary>
        public FilterCalculator(
            Filter filter,
            ValueGenerationRuleCalculator ruleCalculator,
            QcAttributeNameCollection uniqueIdAttributes)
        {
            if (filter == null) {
                throw new ArgumentNullException("filter");
            }

            if (ruleCalculator == null) {
                throw new ArgumentNullException("ruleCalculator");
            }

            this.filter = filter;
            this.ruleCalculator = ruleCalculator;
            this.uniqueIdAttributes = uniqueIdAttributes;
        }


        /// <summary>
        /// Example: a filter with no sub-filters, no include anchors and exclude anchor A rejects
        /// entry A and accepts entry B through the final expression.
        /// </summary>
        public bool MeetFilter(SystemEntry entry)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }

            // A completely empty filter accepts everything without building an anchor.
            if ((filter.Count == 0) && (filter.ExplIncludeAnchors.Count == 0) && (filter.ExplExcludeAnchors.Count == 0)) {
                return true;
            }
            
            if (this.uniqueIdAttributes != null) {
				var anchor = AnchorBuilder.CreateAnchor(entry, this.uniqueIdAttributes);

				// Exclusion is tested before inclusion, so an anchor in both lists is rejected.
				if ((this.filter.ExplExcludeAnchors.Count > 0) && this.filter.ExplExcludeAnchors.Contains(anchor)) {
					return false;
				}
				
                // An explicitly included anchor passes without any sub-filter being evaluated.
                if ((this.filter.ExplIncludeAnchors.Count > 0) && this.filter.ExplIncludeAnchors.Contains(anchor)) {
					return true;
				}
            }

            // Use "Any" because the filter must be at least a logical OR of each of the advanced mode filters.
            return ((this.filter.Count == 0) && (this.filter.ExplIncludeAnchors.Count == 0))
                || this.filter.Any(subFilter => this.MeetSubFilter(subFilter, entry));
        }


        /// <summary>
        /// Same logic as the entry overload, but the anchor comes from the operation's source
        /// object and the conditions are evaluated against the whole operation.
        /// </summary>
        public bool MeetFilter(IOperation operation)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (operation == null) {
                throw new ArgumentNullException("operation");
            }

            if ((filter.Count == 0) && (filter.ExplIncludeAnchors.Count == 0) && (filter.ExplExcludeAnchors.Count == 0)) {
                return true;
            }

            if (this.uniqueIdAttributes != null) {
                var anchor = AnchorBuilder.CreateAnchor(operation.SourceObject, this.uniqueIdAttributes);

                if ((this.filter.ExplExcludeAnchors.Count > 0) && this.filter.ExplExcludeAnchors.Contains(anchor)) {
                    return false;
                }

                if ((this.filter.ExplIncludeAnchors.Count > 0) && this.filter.ExplIncludeAnchors.Contains(anchor)) {
                    return true;
                }
            }

            // Use "Any" because the filter must be at least a logical OR of each of the advanced mode filters.
            return ((this.filter.Count == 0) && (this.filter.ExplIncludeAnchors.Count == 0))
                || this.filter.Any(subFilter => this.MeetSubFilter(subFilter, operation));
        }


        /// <summary>
        /// A sub-filter with no conditions passes, since All over an empty set is true.
        /// </summary>
        bool MeetSubFilter(SubFilter subfilter, SystemEntry entry)
        {
            return subfilter.All(x => this.MeetCondition(x, entry)); // Logical AND
        }
        bool MeetSubFilter(SubFilter subfilter, IOperation operation)
        {
            return subfilter.All(x => this.MeetCondition(x, operation)); // Logical AND
        }


        bool MeetCondition(Condition condition, SystemEntry entry)
        {
            return this.MeetCondition(condition, this.ruleCalculator.CalcRuleStringValue(condition.SourceRule, entry));
        }


        bool MeetCondition(Condition condition, IOperation operation)
        {
            return this.MeetCondition(condition, this.ruleCalculator.CalcRuleStringValue(condition.SourceRule, operation));
        }


        /// <summary>
        /// A null result is treated as a single null value; otherwise negative operators must hold
        /// for every value and positive ones for at least one.
        /// </summary>
        bool MeetCondition(Condition condition, IList<string> ruleResult)
        {
            if (ruleResult == null) {
                return this.MeetCondition(condition, (string)null);
            }
            
            // Example: NotEqual "x" on values [a, x] fails because x breaks All, while Equals "x"
            // on the same values passes through Any.
            return this.IsNegativeCondition(condition)
                ? ruleResult.All(s => this.MeetCondition(condition, s)) // Logical AND
                : ruleResult.Any(s => this.MeetCondition(condition, s)); // Logical OR
        }


        /// <summary>
        /// These five operators are the ones whose multi-value results are combined with All.
        /// </summary>
        bool IsNegativeCondition(Condition condition)
        {
            switch (condition.Operator) {
                case ConditionOperator.NotContain:
                case ConditionOperator.NotBeginWith:
                case ConditionOperator.NotEndWith:
                case ConditionOperator.NotEqual:
                case ConditionOperator.IsNotPresent:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Compares one value with the condition, ignoring case; an operator not listed in the
        /// switch leaves the result false.
        /// </summary>
        bool MeetCondition(Condition condition, string ruleResult)
        {
            var result = false;

            // A null value passes exactly the negative operators, so IsNotPresent and NotEqual
            // both hold for a missing value.
            if (ruleResult == null) {
                return this.IsNegativeCondition(condition);
            }

            switch (condition.Operator) {
                // Any non-null value counts as present, whatever its content.
                case ConditionOperator.IsPresent:
                    result = true; // "The attribute value may not be null" regardless of value!
                    break;

                // Any non-null value makes IsNotPresent fail.
                case ConditionOperator.IsNotPresent:
                    result = false; // "The attribute value must be null" regardless of value!
                    break;

                case ConditionOperator.BeginsWith:
                    result = ruleResult.StartsWith(condition.Value, StringComparison.OrdinalIgnoreCase);
                    break;

                case ConditionOperator.Contains:
                    // Contains and NotContain compare upper-cased copies rather than passing a
                    // StringComparison as the other operators do.
                    result = ruleResult.ToUpper().Contains(condition.Value.ToUpper());
                    break;

                case ConditionOperator.EndsWith:
                    result = ruleResult.EndsWith(condition.Value, StringComparison.OrdinalIgnoreCase);
                    break;

                case ConditionOperator.Equals:
                    result = ruleResult.Equals(condition.Value, StringComparison.OrdinalIgnoreCase); // Case insensitive ("ANSI range") compare
                    break;

                case ConditionOperator.NotBeginWith:
                    result = !ruleResult.StartsWith(condition.Value, StringComparison.OrdinalIgnoreCase);
                    break;

                case ConditionOperator.NotContain:
                    result = !ruleResult.ToUpper().Contains(condition.Value.ToUpper());
                    break;

                case ConditionOperator.NotEndWith:
                    result = !ruleResult.EndsWith(condition.Value, StringComparison.OrdinalIgnoreCase);
                    break;

                case ConditionOperator.NotEqual:
                    result = !ruleResult.Equals(condition.Value, StringComparison.OrdinalIgnoreCase);
                    break;
            }

            return result;
        }
    }
}
