/*
 * Removes every stored connector space whose connection id no longer matches a configured
 * connection. It reads the existing spaces from the project database and the connections from the
 * configuration manager, then compares them by connection id.
 */
using System.Linq;
using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ConnectorSpace;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using NLog;

namespace Torritix.QuickConnect.Server.StorageCollector
{
    internal class ConnectorSpaceCollectorItem : CollectorItem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public override void Execute()
        {
            // The braces mark entry and exit in the debug log. The finally block writes the
            // closing brace even when removal throws.
            log.Debug("{");
            try
            {
                // ToArray takes a fixed snapshot, so the loop does not walk a live enumeration
                // while spaces are being removed.
                var existingCs = DbManagers.ConnectorSpaceManager.EnumerateExistingConnectorSpaces().ToArray();
                // ToDictionary throws if two configured connections share an Id. Here the
                // dictionary serves only for membership checks.
                var connections = ConnectionConfigManager.EnumerateConnections().ToDictionary(c => c.Id);
                foreach (var cs in existingCs)
                    if (!connections.ContainsKey(cs.ConnectionId))
                        DbManagers.ConnectorSpaceManager.RemoveConnectorSpace(cs.ConnectionId);
            }
            finally
            {
                log.Debug("}");
            }
        }
    }
}
