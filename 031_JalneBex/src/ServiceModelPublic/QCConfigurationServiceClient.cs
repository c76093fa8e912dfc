/*
 * WCF proxy for the configuration service contract. Each method passes its arguments to the
 * ClientBase channel and returns the reply, keeping no state of its own. Constructors take the
 * endpoint from configuration, from a named endpoint, or from an explicit binding and address.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using JalneBex.Common.Configuration;

namespace JalneBex.ServiceModelPublic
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

       /// <summary>
       /// The proxy keeps no channel ids, so channelId must come from the caller; the reply list is
       /// returned as received.
       /// </summary>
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
