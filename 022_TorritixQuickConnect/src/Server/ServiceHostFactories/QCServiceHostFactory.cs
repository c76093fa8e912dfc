using System.ServiceModel;
using NLog;

namespace Torritix.QuickConnect.Server.ServiceHostFactories
{
    internal class QCServiceHostFactory : ServiceHostFactoryBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Create a ServiceHost for the MainWCFService type.
        /// </summary>
        public ServiceHost CreateMainWCFServiceHost()
        {
            // Each factory method follows the same rule: build the host from configuration for one
            // service type, and only when that configuration asks for Custom client-certificate
            // validation, attach the validator and service certificate before returning.
            ServiceHost host = new ServiceHost(typeof(MainWCFService));
            if (CheckCustomCertificateValidationMode(host))
            {
                // Must run before the host is opened; credentials set after opening do not affect
                // the running host.
                MakeDefaultAuthentication(host);
            }

            // The host is returned unopened; the caller owns opening and closing it.
            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcServiceConfiguration type.
        /// </summary>
        public ServiceHost CreateQcServiceConfigurationServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(QcServiceConfiguration));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcSyncHistory type.
        /// </summary>
        public ServiceHost CreateQcSyncHistoryServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(QcSyncHistory));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcRollback type.
        /// </summary>
        public ServiceHost CreateQcRollbackServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(QcRollback));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcServiceMonitor type.
        /// </summary>
        public ServiceHost CreateQcServiceMonitorServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(QcServiceMonitor));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcConnectorsEnumerator type.
        /// </summary>
        public ServiceHost CreateQcConnectorsEnumeratorServiceHost()
        {
            // This type comes from the ServerCommon namespace, unlike the other service types
            // here.
            ServiceHost host = new ServiceHost(typeof(ServerCommon.QcConnectorsEnumerator));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcConnectorsEnumeratorCompatibility53 type.
        /// </summary>
        public ServiceHost CreateQcConnectorsEnumeratorServiceHostCompatibility53()
        {
            // Same validation setup as the plain enumerator host, but for the Compatibility53
            // service type, which is hosted separately.
            ServiceHost host = new ServiceHost(typeof(QcConnectorsEnumeratorCompatibility53));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the ConnectorProxy type.
        /// </summary>
        public ServiceHost CreateConnectorProxyServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(ConnectorProxy));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the PasswordManagerService type.
        /// </summary>
        public ServiceHost CreatePasswordManagerServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(PasswordManagerService));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcDataProvider type.
        /// </summary>
        public ServiceHost CreateQcDataProviderServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(QcDataProvider));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        /// <summary>
        /// Create a ServiceHost for the QcConnectionCacheService type.
        /// </summary>
        public ServiceHost CreateQcConnectionCacheServiceHost()
        {
            ServiceHost host = new ServiceHost(typeof(QcConnectionCacheService));
            if (CheckCustomCertificateValidationMode(host))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }
    }
}
