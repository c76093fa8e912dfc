/*
 * Creates sync history clients from a binding and an address; the method is virtual, so a derived
 * factory can change how each client is built.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    internal class QcServiceClientFactory
    {
        public virtual QcSyncHistoryClient CreateQcSyncHistoryClient(Binding binding, EndpointAddress endpointAddress)
        {
            return new QcSyncHistoryClient(binding, endpointAddress);
        }
    }
}
