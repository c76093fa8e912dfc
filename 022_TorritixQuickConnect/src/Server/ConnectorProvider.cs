using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Provider of the connectors installed beside the server (one sub-folder per connector, each
    /// with its ConnectorConfig.xml). Connectors come wrapped as the remote provider wraps them:
    /// schema cached, and serialized when the connector does not support multithreading.
    /// </summary>
    internal class ConnectorProvider : IConnectorProvider
    {
        private readonly IConnectorsSource source = new LocalConnectorsSource();

        public List<QcConnectorInfo> GetConnectorInfos()
        {
            return source.GetConnectorInfos().ToList();
        }

        public QcConnectorInfo GetConnectorInfoById(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            QcConnectorInfo info = GetConnectorInfos().LastOrDefault(ci => ci.Id == id);
            if (info == null)
            {
                throw new ApplicationException("Can't find connector '" + id + "'");
            }
            return info;
        }

        public IQcConnector GetConnector(QcConnectorInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            IQcConnector connector = new QcSchemaCachedConnector(source.GetConnector(info));
            if (!info.SupportsMultithreading)
            {
                connector = new QcConnectorTS(connector);
            }
            return connector;
        }

        public IQcConnector GetConnectorById(string id)
        {
            return GetConnector(GetConnectorInfoById(id));
        }
    }

    /// <summary>
    /// Gives the one pool of connectors that shared connections use.
    /// </summary>
    internal class ConnectionPoolProvider : IConnectionPoolProvider
    {
        private readonly CachedConnectorsPool pool = new CachedConnectorsPool();

        public IQcConnectorPool CachedConnectorsPool
        {
            get { return pool; }
        }
    }
}
