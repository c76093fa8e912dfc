/*
 * Holds the per-object-type workflow sets for one Exchange version, keyed by object type name with
 * the default string comparer, and records that version.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    internal class ECExchangeObjects : Dictionary<string, ECObjectWorkflows>
    {
        public ExchangeVersion Version { get; set; }
        public ECExchangeObjects(ExchangeVersion version)
        {
            this.Version = version;
        }
    }
}
