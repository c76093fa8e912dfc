/*
 * Builds the two ServiceHost instances the host manager opens, one per service type. Each host
 * takes its settings from the service configuration, and only when that configuration asks for
 * custom client certificate validation does the factory attach its own validator and service
 * certificate.
 */
using System.ServiceModel;
using System.ServiceModel.Security;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal.Cert;
using NLog;

namespace Torritix.QuickConnect.RemoteConnectorsServer {
    internal static class RemoteConnectorServerHostFactory {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static ServiceHost CreateQcConnectorsEnumeratorServiceHost() {
            var host = new ServiceHost(typeof(QcConnectorsEnumerator));
            if(CheckCustomCertificateValidationMode(host)) {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        public static ServiceHost CreateRemoteConnectorProxyServiceHost() {
            var host = new ServiceHost(typeof(RemoteConnectorProxy));
            // Only the proxy host gets the known-types serializer behaviour, applied before
            // authentication is set up and before the host is opened.
            KnownTypesSerializerBehavior.Apply(host);
            if(CheckCustomCertificateValidationMode(host)) {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        private static bool CheckCustomCertificateValidationMode(ServiceHost host) {
            // Evaluates to false when the credentials or the client certificate settings are
            // absent, which leaves the host's configured authentication untouched.
            var result = host.Credentials != null && host.Credentials.ClientCertificate != null && host.Credentials.ClientCertificate.Authentication.CertificateValidationMode == X509CertificateValidationMode.Custom;
            return result;
        }

        private static void MakeDefaultAuthentication(ServiceHost host) {
            try {
                log.Debug("{");
                host.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = new CustomCertificateValidator();
                host.Credentials.ServiceCertificate.Certificate = CertificateStore.ServiceCertificate;
            } finally {
                log.Debug("}");
            }
        }
    }
}
