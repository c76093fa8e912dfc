/*
 * Bundles a connection point's description with its connection and its connector info, so the
 * three travel together as one value.
 */
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ConnectionPoints
{
    class ConnectionPointInfo
    {
        public IConnectionPointDescription ConnectionPointDescription { get; set; }
        public ServiceModel.Internal.Connection Connection { get; set; }
        public QcConnectorInfo ConnectorInfo { get; set; }
    }
}
