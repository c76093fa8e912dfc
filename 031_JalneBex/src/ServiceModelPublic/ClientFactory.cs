/*
 * Builds the public service clients from a caller-supplied binding and address, returning a new
 * instance on each call. Nothing is cached, so the caller owns each client and must close or
 * dispose it.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace JalneBex.ServiceModelPublic
{
    public class ClientFactory
    {
        /// <summary>
        /// Virtual, like all five factory methods here, so a derived factory can return
        /// preconfigured or substitute clients.
        /// </summary>
        public virtual QCWorkflowServiceClient CreateQCWorkflowService(Binding binding, EndpointAddress endpointAddress)
        {
            return new QCWorkflowServiceClient(binding, endpointAddress);
        }

        public virtual QCSyncHistoryReaderClient CreateQCSyncHistoryReader(Binding binding, EndpointAddress endpointAddress)
        {
            return new QCSyncHistoryReaderClient(binding, endpointAddress);
        }

        public virtual QCObjectsReaderClient CreateQCObjectsReader(Binding binding, EndpointAddress endpointAddress)
        {
            return new QCObjectsReaderClient(binding, endpointAddress);
        }

        public virtual QCConfigurationServiceClient CreateQCConfigurationService(Binding binding, EndpointAddress endpointAddress)
        {
            return new QCConfigurationServiceClient(binding, endpointAddress);
        }

        public virtual QCPasswordSyncServiceClient CreateQCPasswordSyncServiceClient(Binding binding, EndpointAddress endpointAddress)
        {
            return new QCPasswordSyncServiceClient(binding, endpointAddress);
        }
    }
}
