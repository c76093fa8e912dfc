using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.QuickConnect.ServiceModel.Internal.Cert;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Class provides functionality to create objects required for communication with the certificate credentials. 
    /// </summary>
    internal class ClientCertQcCommunicationManager : QcCommunicationManager
    {
        /// <summary>
        /// Initializes an instance of the class.
        /// </summary>
        public ClientCertQcCommunicationManager(QcServiceConnectionParameters connectionParameters) : base(connectionParameters)
        {
        }

        /// <summary>
        /// Creates TCP communication binding.
        /// </summary>
        /// <returns>Channel binding</returns>
        protected override NetTcpBinding CreateNetTcpBinding()
        {
            // Starts from the base binding so the timeouts and quotas stay the same for
            // certificate connections.
            NetTcpBinding binding = base.CreateNetTcpBinding();
            // Message security with a certificate credential means the client must present the
            // certificate set by the options classes.
            binding.Security.Mode = SecurityMode.Message;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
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
        protected override EndpointAddress CreateEndpointAddress(string serverName, int? port, string upn, string wcfServiceName, string servicePathLocal)
        {
            // The base call still builds the URI from server, port and paths; its UPN or SPN
            // identity is thrown away.
            EndpointAddress endpointAddress = base.CreateEndpointAddress(serverName, port, upn, wcfServiceName, servicePathLocal);
            var x509CertificateEndpointIdentity = new X509CertificateEndpointIdentity(CertificateStore.ServiceCertificate);
            // Only the identity changes: the URI and headers are carried over, and the service is
            // expected to present CertificateStore.ServiceCertificate.
            var addr = new EndpointAddress(endpointAddress.Uri, x509CertificateEndpointIdentity, endpointAddress.Headers);
            return addr;
        }
    }
}
