using System.ComponentModel.Design;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Torritix.QuickConnect.EventLogging;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using NLog;

namespace Torritix.QuickConnect.Server.ServiceHostFactories
{
    /// <summary>
    /// Creates the hosts for the management services, adding authentication only when custom
    /// certificate validation mode is on.
    /// </summary>
    internal class ManagementShellHostFactory : ServiceHostFactoryBase
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public ServiceHost CreateQCSyncHistoryReaderServiceHost()
        {
            ServiceHost result = new ServiceHost(typeof(QCSyncHistoryReaderService));

            if (CheckCustomCertificateValidationMode(result))
            {
                MakeDefaultAuthentication(result);
            }    

            return result;
        }

        public ServiceHost CreateQCWorkflowServiceHost()
        {
            // This host is built from a service instance rather than a type, so every call shares
            // that one QCWorkflowService object.
            ServiceHost result = new ServiceHost(new QCWorkflowService());

            if (CheckCustomCertificateValidationMode(result))
            {
                MakeDefaultAuthentication(result);
            }

            return result;
        }

        public ServiceHost CreateQCObjectsReaderServiceHost()
        {
            ServiceHost result = new ServiceHost(typeof(QCObjectsReaderService));

            if (CheckCustomCertificateValidationMode(result))
            {
                MakeDefaultAuthentication(result);
            }            

            return result;
        }

        public ServiceHost CreateQCConfigurationServiceHost()
        {
            ServiceHost result = new ServiceHost(typeof(QCConfigurationService));

            if (CheckCustomCertificateValidationMode(result))
            {
                MakeDefaultAuthentication(result);
            }

            return result;
        }

        public ServiceHost CreateQCPasswordSyncServiceHost()
        {
            ServiceHost result = new ServiceHost(typeof(QCPasswordSyncService));

            if (CheckCustomCertificateValidationMode(result))
            {
                MakeDefaultAuthentication(result);
            }

            return result;
        }
        


    }
    
}
