// WCF client proxy of IQcServiceHostConfiguration: every operation forwards to the channel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class QcServiceHostConfigurationClient : ClientBase<IQcServiceHostConfiguration>, IQcServiceHostConfiguration
    {
        public QcServiceHostConfigurationClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcServiceHostConfigurationClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public int? GetNetTcpBindingPort()
        {
            return Channel.GetNetTcpBindingPort();
        }

        public ServiceHostOpeningStatus ChangeNetTcpBindingPort(int? port)
        {
            return Channel.ChangeNetTcpBindingPort(port);
        }

        public ServiceHostOpeningStatus GetServiceHostStatus()
        {
            return Channel.GetServiceHostStatus();
        }
    }
}
