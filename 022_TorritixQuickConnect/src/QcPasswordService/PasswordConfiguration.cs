/*
 * Indexes password synchronization rules by source connection, then by target connection, in a
 * two-level dictionary that CreateFromRules builds once and the lookup methods read.
 * GetRulesBetweenConnections walks both levels and returns null when either level is missing. The
 * connection lists are snapshots of the keys, taken when they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcPasswordService
{
    class PasswordConfiguration
    {
        public PasswordConfiguration()
        {
        }

        public IList<Guid> SourceConnections
        {
            get { return configuration.Keys.ToArray(); }
        }

        public IList<Guid> TargetConnections
        {
            get
            {
                // A target reached from several sources appears once per source, so the list can
                // hold duplicates. For A→{X,Y} and B→{X}, the list holds X twice and Y once.
                IList<Guid> result = configuration.Values.SelectMany(d => d.Keys).ToArray();
                return result;
            }
        }

        public Dictionary<Guid, List<PasswordSynchronizationRule>> GetConfigurationForSourceConnection(Guid sourceConnectionId)
        {
            Dictionary<Guid, List<PasswordSynchronizationRule>> result;
            // TryGetValue leaves result null on a miss, so an unknown source returns null rather
            // than an empty dictionary. A hit returns the inner dictionary itself, so changing it
            // changes this configuration.
            configuration.TryGetValue(sourceConnectionId, out result);
            return result;
        }

        public List<PasswordSynchronizationRule> GetRulesBetweenConnections(Guid sourceConnectionId,
                                                                            Guid targetConnectionId)
        {
            List<PasswordSynchronizationRule> result = null;
            var sourceConnectionConfig = GetConfigurationForSourceConnection(sourceConnectionId);
            if (sourceConnectionConfig != null)
            {
                sourceConnectionConfig.TryGetValue(targetConnectionId, out result);
            }

            return result;
        }

        public static PasswordConfiguration CreateFromRules(IEnumerable<PasswordSynchronizationRule> rules)
        {
            var pc = new PasswordConfiguration();
            foreach (var rule in rules)
            {
                Dictionary<Guid, List<PasswordSynchronizationRule>> sourceConfig;
                // Rules are grouped by source and then by target. Several rules for the same pair
                // are all kept, in input order, and none is dropped as a duplicate.
                if (!pc.configuration.TryGetValue(rule.SourceConnectionId, out sourceConfig))
                {
                    sourceConfig = new Dictionary<Guid, List<PasswordSynchronizationRule>>();
                    pc.configuration[rule.SourceConnectionId] = sourceConfig;
                }

                List<PasswordSynchronizationRule> rulesForPair = null;

                if (!sourceConfig.TryGetValue(rule.TargetConnectionId, out rulesForPair))
                {
                    rulesForPair = new List<PasswordSynchronizationRule>();
                    sourceConfig[rule.TargetConnectionId] = rulesForPair;
                }

                rulesForPair.Add(rule);
            }

            return pc;
        }


        /// <summary>
        /// The initializer runs before any constructor body, so CreateFromRules can fill this
        /// dictionary right after new.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, List<PasswordSynchronizationRule>>> configuration =
            new Dictionary<Guid, Dictionary<Guid, List<PasswordSynchronizationRule>>>();
    }
}
