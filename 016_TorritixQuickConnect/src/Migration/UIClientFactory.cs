/*
 * Creates service clients aimed at the port that the Quick Connect service host reports.
 * InitializeServicePort must run first: it asks the host configuration client for its status and
 * port, and stores the port in a static field. CreateQcServiceClient and
 * CreateQcServiceConfigurationClient then move net.tcp endpoints that use the default port onto
 * that port. Before initialization the port is null, and endpoints stay as created.
 */
using System;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Migration {
    public class UIClientFactory {
        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        private static int? _servicePort;

        /// <summary>
        /// Returns true on success and throws for any other status, so it never returns false. The
        /// port is stored before the status check, so it stays set even when this throws.
        /// </summary>
        public static bool InitializeServicePort() {
            bool serviceIsOk = false;
            _servicePort = null;

            using(QcServiceHostConfigurationClient serviceHostConfigurationClient = CreateQcServiceHostConfigurationClient()) {
                var serviceHostOpeningStatus = serviceHostConfigurationClient.GetServiceHostStatus();
                _servicePort = serviceHostConfigurationClient.GetNetTcpBindingPort();
                switch(serviceHostOpeningStatus.Result) {
                    case ServiceHostOpeningResult.Success:
                        serviceIsOk = true;
                        break;

                    case ServiceHostOpeningResult.OtherError:
                    default:
                        throw new Exception("Quick Connect Service cannot be contacted",
                        new Exception(serviceHostOpeningStatus.ErrorDetails));
                }
            }

            return serviceIsOk;
        }

        public static QcServiceClient CreateQcServiceClient() {
            return GetClient(ClientFactory.CreateQcServiceClient(), _servicePort) as QcServiceClient;
        }

        public static QcServiceHostConfigurationClient CreateQcServiceHostConfigurationClient() {
            return ClientFactory.CreateQcServiceHostConfigurationClient();
        }

        public static QcServiceConfigurationClient CreateQcServiceConfigurationClient() {
            return GetClient(ClientFactory.CreateQcServiceConfigurationClient(), _servicePort) as QcServiceConfigurationClient;
        }

        private static ClientBase<T> GetClient<T>(ClientBase<T> srcClient, int? port) where T : class {
            if(port.HasValue) {
                EndpointAddress srcEndpointAddress = srcClient.Endpoint.Address;
                if(srcEndpointAddress.Uri.Scheme == Uri.UriSchemeNetTcp && srcEndpointAddress.Uri.IsDefaultPort) {
                    UriBuilder newUriBuilder = new UriBuilder(srcEndpointAddress.Uri);
                    newUriBuilder.Port = port.Value;
                    EndpointAddressBuilder newEndpointAddressBuilder = new EndpointAddressBuilder(srcEndpointAddress);
                    newEndpointAddressBuilder.Uri = newUriBuilder.Uri;
                    srcClient.Endpoint.Address = newEndpointAddressBuilder.ToEndpointAddress();
                }
            }
            return srcClient;
        }
    }
}
