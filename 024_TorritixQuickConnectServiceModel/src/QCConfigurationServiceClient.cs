using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    public class QCConfigurationServiceClient : ClientBase<IQCConfigurationServiceContract>, IQCConfigurationServiceContract
    {
        public QCConfigurationServiceClient() { }

        public QCConfigurationServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName) { }

        public QCConfigurationServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCConfigurationServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCConfigurationServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress) { }

        public Guid CreateWorkflowsChannel(string workflowNameFilter)
        {
            return Channel.CreateWorkflowsChannel(workflowNameFilter);
        }

        public IList<Workflow> GetWorkflowsPage(Guid channelId, int pageSize)
        {
            return Channel.GetWorkflowsPage(channelId, pageSize);
        }

        public bool CloseSyncHistoryChannel(Guid channelId)
        {
            return Channel.CloseSyncHistoryChannel(channelId);
        }
    }
}
