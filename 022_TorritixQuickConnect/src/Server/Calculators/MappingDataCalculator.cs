/*
 * Fills a mapping-data blank for one connection: for every mapping rule it stores each condition's
 * computed value and a flag derived from the rule's filter and container scope for that
 * connection.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    using System;
    using System.Linq;

    using Torritix.QuickConnect.Server.Extensions;
    using Torritix.QuickConnect.ExecutionStorage;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.UnifiedConnectorModel;


    public class MappingDataCalculator
    {
        readonly MappingRuleCollection mappingRules;
        readonly ValueGenerationRuleCalculator valueCalculator;
        readonly ConnectionContext connectionContext;


        public MappingDataCalculator(MappingRuleCollection mappingRules, ConnectionContext connectionContext, QcExtensionCommandProcessor extensionCommandProcessor)
        {
            if (mappingRules == null) {
                throw new ArgumentNullException("mappingRules");
            }
            
            this.mappingRules = mappingRules;
            this.connectionContext = connectionContext;

            // The value calculator is given only this connection's context and null for the second
            // one, so all rules are computed against a single side.
            this.valueCalculator = new ValueGenerationRuleCalculator(extensionCommandProcessor, connectionContext, null);
        }


        /// <summary>
        /// The blank is filled in place and returned as well.
        /// </summary>
        public IMappingDataBlank FillMappingData(IMappingDataBlank blank)
        {
            foreach (MappingRule rule in this.mappingRules) {
				foreach (MappingCondition condition in rule) {
                    // Each condition keeps one value rule per connection; the one for this
                    // connection's id is computed against the blank's entry.
                    var value = this.valueCalculator.CalcRuleSingleStringValue(condition.ValueRule[this.connectionContext.Connection.Id], blank.Entry);
                    blank[rule.Id, condition.Id] = value;
                }
                // The stored flag is the negation of MeetConditions, so it is true when the entry
                // fails the rule's filter or scope.
                blank[rule.Id] = !this.MeetConditions(rule, blank.Entry, connectionContext.Connection.Id);
            }

            return blank;
        }

        /// <summary>
        /// Filter is checked before containers, and a missing or empty filter or container list
        /// imposes no restriction.
        /// </summary>
        bool MeetConditions(MappingRule rule, SystemEntry entry, Guid connectionId)
        {
            ContainerNodeCollection containers = rule.Containers[connectionId];

            Filter filter = rule.Filter[connectionId];

            // A new FilterCalculator is built for each rule on each call, reusing this instance's
            // value calculator and the connection's unique-id attributes.
            if (filter != null && filter.Any()) {
                var filterCalc = new FilterCalculator(filter, this.valueCalculator, this.connectionContext.Connection.UniqueIdAttributes);

                if (!filterCalc.MeetFilter(entry)) {
                    return false;
                }
            }

            // Scope is evaluated only for entries that already passed the filter.
            if (containers != null && containers.Any()) {
                var scopeCalc = new ScopeCalculator(containers, this.connectionContext.Connector);

                if (!scopeCalc.MeetScope(entry)) {
                    return false;
                }
            }

            return true;
        }
    }
}
