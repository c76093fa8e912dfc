/*
 * Creates one client object per call for each of the five services, passing the caller's binding
 * and endpoint address straight to that client's constructor. Nothing is cached or shared, so
 * every call returns a new instance that the caller owns.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    /// <summary>
    /// Factory for all services 
    /// </summary>
    public class ClientFactory
    {
        /// <summary>
        /// Each method is virtual, so a derived factory can override it and return a different
        /// instance of the same client type.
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
