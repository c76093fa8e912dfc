/*
 * Turns the base communication manager into its user name variant. The binding switches to message
 * security with user name credentials. The endpoint gets a /UserName path suffix and expects the
 * bundled service certificate as the server identity.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.QuickConnect.ServiceModel.Internal.Cert;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    internal class UserNameQcCommunicationManager : QcCommunicationManager
    {
        public UserNameQcCommunicationManager(QcServiceConnectionParameters connectionParameters) : base(connectionParameters)
        {
        }
        
        protected override NetTcpBinding CreateNetTcpBinding()
        {
            // Everything else comes from the base binding; only the security mode and the client
            // credential type change.
            var binding = base.CreateNetTcpBinding();
            binding.Security.Mode = SecurityMode.Message;
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;            
            return binding;
        }

        /// <summary>
        /// Calls after creating and correct when client is using username authentication.
        /// </summary>
        protected override System.ServiceModel.EndpointAddress CreateEndpointAddress(string serverName, int? port, string upn, string wcfServiceName, string servicePathLocal)
        {
            var endpointAddress = base.CreateEndpointAddress(serverName, port, upn, wcfServiceName, servicePathLocal);
            // Both branches produce the same path. For example, a base path of /QcService becomes
            // /QcService/UserName.
            var newPath = string.IsNullOrEmpty(wcfServiceName) ? string.Format("{0}/UserName", endpointAddress.Uri.AbsolutePath) : string.Format("{0}/UserName", endpointAddress.Uri.AbsolutePath);
            // The new path starts with "/", so resolving it against the base URI keeps the scheme,
            // host and port and replaces only the path.
            var newUriBuilder = new Uri(endpointAddress.Uri, newPath);
            // The base address's identity is replaced by the service certificate, so the client
            // expects the server to present that certificate; the headers are carried over
            // unchanged.
            var endpointAdress = new EndpointAddress(newUriBuilder, new X509CertificateEndpointIdentity(CertificateStore.ServiceCertificate), endpointAddress.Headers);
            return endpointAdress;
        }

    }
}
