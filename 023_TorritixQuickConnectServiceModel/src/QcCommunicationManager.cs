using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// The class provides functionality to create all WCF related objects required to establish the connection.
    /// </summary>
    internal class QcCommunicationManager
    {
        /// <summary>
        /// Gets or sets connection parameters used to establish the connection.
        /// </summary>
        private QcServiceConnectionParameters ConnectionParameters { get; set; }

        /// <summary>
        /// Initialize an instance of the class.
        /// </summary>
        /// <param name="connectionParameters"></param>
        public QcCommunicationManager(QcServiceConnectionParameters connectionParameters)
        {
            // The manager only reads these parameters when an address is built, so they must be
            // non-null before CreateEndpointAddress is called.
            ConnectionParameters = connectionParameters;
        }

        /// <summary>
        /// Creates communication binding
        /// </summary>
        /// <returns>Channel binding</returns>
        public Binding CreateBinding()
        {
            // Always TCP; subclasses change the security settings by overriding
            // CreateNetTcpBinding rather than this method.
            Binding binding = CreateNetTcpBinding();
            return binding;
        }

        /// <summary>
        /// Creates endpoint address.
        /// </summary>
        /// <param name="wcfServiceName">WCF Service name.</param>
        /// <param name="servicePathLocal">Local service path.</param>
        /// <returns>Endpoint Address.</returns>
        public EndpointAddress CreateEndpointAddress(string wcfServiceName, string servicePathLocal)
        {
            // Reads the current parameters on every call, so each address reflects the server,
            // port and UPN held at that moment.
            var connectionParameters = ConnectionParameters;
            string serverName = connectionParameters.ServerName;
            int? port = connectionParameters.Port;
            string upn = connectionParameters.Upn;
            EndpointAddress endpointAddress = CreateEndpointAddress(
                serverName, port, upn, wcfServiceName, servicePathLocal);
            return endpointAddress;
        }

        /// <summary>
        /// Creates TCP communication binding.
        /// </summary>
        /// <returns>Channel binding</returns>
        protected virtual NetTcpBinding CreateNetTcpBinding()
        {
            // Timeouts of 24 hours keep long server operations from being cut off. 20971520 is 20
            // * 1024 * 1024, a 20 MB cap on message size and reader quotas. 512 * 1024 gives a
            // 524288-byte buffer pool. Large object lists fail if these limits are lowered.
            var binding = new NetTcpBinding
            {
                ReceiveTimeout = TimeSpan.FromHours(24),
                SendTimeout = TimeSpan.FromHours(24),
                MaxBufferPoolSize = 512 * 1024,
                MaxReceivedMessageSize = 20971520,
                ReaderQuotas = { MaxBytesPerRead = 20971520, MaxStringContentLength = 20971520},
            };

            return binding;
        }

        /// <summary>
        /// Provides functionality to create the service endpoint address.
        /// </summary>
        /// <param name="serverName">QC Server name.</param>
        /// <param name="port">QC Server port.</param>
        /// <param name="upn">Service UPN.</param>
        /// <param name="wcfServiceName">WCF Service name.</param>
        /// <param name="servicePathLocal">Local service path.</param>
        /// <returns>Endpoint Address.</returns>
        protected virtual EndpointAddress CreateEndpointAddress(string serverName, int? port, string upn, string wcfServiceName, string servicePathLocal)
        {
            // A null or empty server name falls back to localhost.
            string server = string.IsNullOrEmpty(serverName) ? "localhost" : serverName;
            // With no port, the URI carries none and net.tcp uses its default port.
            string serverAndPort = port.HasValue ? string.Format("{0}:{1}", server, port) : server;
            string uri = string.Format("net.tcp://{0}/{1}", serverAndPort, servicePathLocal);
            // With no service name, the address stops at the local service path.
            if (!string.IsNullOrEmpty(wcfServiceName))
            {
                uri = uri + @"/" + wcfServiceName;
            }
            // A server name or path that does not form a valid URI throws here.
            var ur = new Uri(uri);
            // Only a null UPN selects the SPN identity; any non-null UPN string is used as a UPN
            // identity.
            EndpointIdentity endpointIdentity = upn != null
                                                    ? EndpointIdentity.CreateUpnIdentity(upn)
                                                    : EndpointIdentity.CreateSpnIdentity(string.Empty);

            var endpointAddress = new EndpointAddress(ur, endpointIdentity);
            return endpointAddress;
        }
    }
}
