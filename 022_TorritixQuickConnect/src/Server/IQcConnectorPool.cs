/*
 * Keeps connector instances per connection configuration; TryGet hands one out, while Put and
 * ReturnBack hand one in, each reporting success as a bool.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    interface IQcConnectorPool
    {
        bool TryGetConnectorInstance(Connection connConfig, out IQcConnector connector);

        bool PutConnectorInstance(Connection connConfig, IQcConnector connector);

        bool ReturnBackConnectorInstance(Connection connConfig, IQcConnector connector);
    }
}
