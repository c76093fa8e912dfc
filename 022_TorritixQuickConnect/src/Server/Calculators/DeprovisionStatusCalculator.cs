/*
 * Reads whether an object is marked as deprovisioned, using a per-object-type configuration that
 * names the attribute holding the flag.
 */
namespace Torritix.QuickConnect.Server.Calculators
{
    using System;
    using System.Collections.Generic;

    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.UnifiedConnectorModel;


    public class DeprovisionStatusCalculator
    {
        readonly IDictionary<string, DeprovisionConfigurationEntry> configuration;


        public DeprovisionStatusCalculator(IDictionary<string, DeprovisionConfigurationEntry> configuration)
        {
            if (configuration == null) {
                throw new ArgumentNullException("configuration");
            }

            this.configuration = configuration;
        }


        /// <summary>
        /// Object types missing from the configuration are never treated as deprovisioned.
        /// </summary>
        public bool IsDeprovisioned(SystemEntry entry)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }

            DeprovisionConfigurationEntry configEntry;
            if (this.configuration.TryGetValue(entry.ObjectType, out configEntry)) {
                // A missing attribute yields false; otherwise the attribute's boolean value
                // decides.
                var attribute = entry.Attributes[configEntry.DeprovisionAttr];
                return (attribute != null) && attribute.GetBooleanValue();
            }

            return false;
        }
    }
}
