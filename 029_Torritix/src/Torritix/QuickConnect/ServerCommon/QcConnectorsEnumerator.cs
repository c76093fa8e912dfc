using System.Collections.Generic;
using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServerCommon
{
    /// <summary>
    /// The connectors enumerator service that the server hosts open: it lists the connectors
    /// installed beside this assembly, as ConnectorInfoProvider finds them.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class QcConnectorsEnumerator : IQcConnectorsEnumeratorService
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly IConnectorInfoProvider connectorInfoProvider = new ConnectorInfoProvider();

        public List<QcConnectorInfo> EnumerateConnectors()
        {
            log.Debug("{");
            try
            {
                return connectorInfoProvider.GetConnectorInfos();
            }
            finally
            {
                log.Debug("}");
            }
        }
    }
}
