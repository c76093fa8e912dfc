using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Designates connectors for multiple connections.
    /// </summary>
    internal class ConnectorsManager : IConnectorsManager
    {
        /// <summary>
        /// There is one cache per manager, shared by every connector it creates. Schema read
        /// through one connector is therefore reused by others with the same connection and
        /// parameters.
        /// </summary>
        private readonly SchemaCache schemaCache = new SchemaCache();
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets new connector object.
        /// </summary>
        /// <returns><see cref="IQcConnector"/> instance.</returns>
        public QcConnector GetConnector()
        {
            return new QcConnector(schemaCache);
        }

        /// <summary>
        /// Gets new connector object and sets up connection.
        /// </summary>
        /// <param name="connection">Configured connection.</param>
        /// <returns><see cref="IQcConnector"/> instance.</returns>
        public QcConnector GetConnector(Connection connection)
        {
            // Setting Connection also copies its ConnectorId; no connection is opened here.
            var result = this.GetConnector();
            result.Connection = connection;
            return result;
        }
    }
}
