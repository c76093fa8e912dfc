namespace Torritix.QuickConnect.UI
{
    using System;
    using System.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UI.ToolsAndSettingsMenu;
    using Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels;
    using NLog;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    /// <summary>
    /// Contains functions to create different WCF service clients for internal use with Quick Connect service.
    /// </summary>
    internal class UIClientFactory
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null means the configured endpoint ports are used unchanged. The value is set by
        /// InitializeServicePort and is then applied to every client created later.
        /// </summary>
        private static int? _servicePort;
        
        /// <summary>
        /// Gets connection status and if needed will setup communication port.
        /// </summary>
        /// <returns>True if can connect to server</returns>
        public static bool InitializeServicePort()
        {
            bool isInitialized = false;

            // Cleared first so that a failed status check does not leave a stale port behind for
            // later clients.
            _servicePort = null;
            using (QcServiceHostConfigurationClient clientHost = CreateQcServiceHostConfigurationClient())
            {
                var status = clientHost.GetServiceHostStatus();
                // The port is read before the status is examined, so a successful start uses the
                // host's current port even when no dialog is shown.
                _servicePort = clientHost.GetNetTcpBindingPort();
                switch (status.Result)
                {
                    case ServiceHostOpeningResult.Success:
                        isInitialized = true;
                        break;

                    case ServiceHostOpeningResult.AddressAlreadyInUse:
                        {
                            // The host client is passed to the dialog view model while it is still
                            // inside the using block. The port is chosen while that connection is
                            // open.
                            var vm = new ServicePortSelectionDialogViewModel(clientHost, needRestart: false);
                            var dialog = new ServicePortSelectionDialog(isChangeInRuntime: false);

                            bool? result = CommonDialog.ShowDialog(dialog, vm);
                            // If the user cancels the port dialog, the method returns false, and
                            // the port read from the host stays in place.
                            if (result.HasValue && result.Value)
                            {
                                _servicePort = vm.ServicePort;
                                isInitialized = true;
                            }

                            break;
                        }

                    // Any unknown result is treated the same as Error: the details are shown and
                    // initialization fails.
                    case ServiceHostOpeningResult.OtherError:
                    default:
                        QCMessageBox.Show(status.ErrorDetails, "Quick Connect Service cannot be contacted");
                        break;
                }
            }

            return isInitialized;
        }

        /// <summary>
        /// Creates client to work with synchronization service.
        /// </summary>
        /// <returns>Client to work with synchronization service</returns>
        public static QcServiceClient CreateQcServiceClient()
        {
            return GetClient(ClientFactory.CreateQcServiceClient(), _servicePort) as QcServiceClient;
        }

        /// <summary>
        /// Creates client to work with synchronization service monitoring.
        /// </summary>
        /// <param name="callback">Callback for the service monitor client</param>
        /// <returns>Client to work with synchronization service monitoring</returns>
        public static QcServiceMonitorClient CreateQcServiceMonitorMonitorClient(IQcServiceMonitorCallback callback)
        {
            return GetClient(ClientFactory.CreateQcServiceMonitorMonitorClient(callback), _servicePort) as QcServiceMonitorClient;
        }

        /// <summary>
        /// Creates client to work with synchronization history.
        /// </summary>
        /// <returns>Client to work with synchronization history</returns>
        public static QcSyncHistoryClient CreateQcSyncHistoryClient()
        {
            return GetClient(ClientFactory.CreateQcSyncHistoryClient(), _servicePort) as QcSyncHistoryClient;
        }

        /// <summary>
        /// Creates client to get installed connectors.
        /// </summary>
        /// <returns>Client to work with installed connectors</returns>
        public static QcConnectorsEnumeratorServiceClient CreateQcConnectorsEnumeratorServiceClient()
        {
            return GetClient(ClientFactory.CreateQcConnectorsEnumeratorServiceClient(), _servicePort) as QcConnectorsEnumeratorServiceClient;
        }

        /// <summary>
        /// Creates client to work UI connectors proxy.
        /// </summary>
        /// <returns>Client to work with connectors to get schema and mapping taskpanes</returns>
        public static ConnectorProxyClient CreateConnectorProxyClient()
        {
            return GetClient(ClientFactory.CreateConnectorProxyClient(), _servicePort) as ConnectorProxyClient;
        }

        /// <summary>
        /// Creates client to work with remote connectors proxy.
        /// </summary>
        /// <param name="callback">Callback for the connector client</param>
        /// <returns>Client to work with connectors to get schema and mapping taskpanes</returns>
        public static RemoteConnectorProxyClient CreateRemoteConnectorProxyClient(IConnectorProxyReferenceAttributesCallback callback)
        {
            return GetClient(ClientFactory.CreateRemoteConnectorProxyClient(callback), _servicePort) as RemoteConnectorProxyClient;
        }

        /// <summary>
        /// Creates client to work with synchronization configuration.
        /// </summary>
        /// <returns>Client to work with synchronization configuration</returns>
        public static QcServiceConfigurationClient CreateQcServiceConfigurationClient()
        {
            return GetClient(ClientFactory.CreateQcServiceConfigurationClient(), _servicePort) as QcServiceConfigurationClient;
        }

        /// <summary>
        /// Creates client to work with host service configuration.
        /// </summary>
        /// <returns>Client to work with host service configuration</returns>
        public static QcServiceHostConfigurationClient CreateQcServiceHostConfigurationClient()
        {
            return ClientFactory.CreateQcServiceHostConfigurationClient();
        }

        private static ClientBase<T> GetClient<T>(ClientBase<T> srcClient, int? port)
            where T : class
        {
            if (port != null)
            {
                EndpointAddress endpointAddress = srcClient.Endpoint.Address;
                if ((endpointAddress.Uri.Scheme == Uri.UriSchemeNetTcp) &&
                    endpointAddress.Uri.IsDefaultPort)
                {
                    var portableUri = new UriBuilder(endpointAddress.Uri);
                    portableUri.Port = port.Value;
               
                    // EndpointAddressBuilder copies the identity and headers from the existing
                    // address, so only the URI changes.
                    var endpointAddressBuilder = new EndpointAddressBuilder(endpointAddress);
                    endpointAddressBuilder.Uri = portableUri.Uri;
                    srcClient.Endpoint.Address = endpointAddressBuilder.ToEndpointAddress();
                }
            }

            return srcClient;
        }
    }
}
