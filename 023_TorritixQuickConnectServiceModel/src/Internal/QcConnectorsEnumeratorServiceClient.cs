// WCF client proxy of IQcConnectorsEnumeratorService: every operation forwards to the channel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class QcConnectorsEnumeratorServiceClient : ClientBase<IQcConnectorsEnumeratorService>, IQcConnectorsEnumeratorService
    {
        public QcConnectorsEnumeratorServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcConnectorsEnumeratorServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public List<QcConnectorInfo> EnumerateConnectors()
        {
            return Channel.EnumerateConnectors();
        }
    }
}
