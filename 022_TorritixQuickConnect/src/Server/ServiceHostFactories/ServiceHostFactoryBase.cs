/*
 * Both methods are meant to be applied in order to a newly built ServiceHost. The first reports
 * whether the host's client certificate validation mode is already set to Custom. Only when it
 * returns true does the caller run the second, which installs the custom validator and the service
 * certificate. Both are virtual, so a derived factory can change either step.
 */
using System.ServiceModel;
using System.ServiceModel.Security;
using NLog;

namespace Torritix.QuickConnect.Server.ServiceHostFactories
{
    internal class ServiceHostFactoryBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks if we need to use custom behavior
        /// </summary>
        protected virtual bool CheckCustomCertificateValidationMode(ServiceHost host)
        {
            log.Debug("{");
            try
            {
                // The chained null checks short-circuit, so a host without credentials or client
                // certificate settings gives false instead of throwing.
                bool result = host.Credentials != null && host.Credentials.ClientCertificate != null &&
                              host.Credentials.ClientCertificate.Authentication.CertificateValidationMode == X509CertificateValidationMode.Custom;
                log.Debug("res: " + result);
                return result;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Uses custom certificate validation
        /// </summary>
        protected virtual void MakeDefaultAuthentication(ServiceHost host)
        {
            try
            {
                log.Debug("{");
                // Credentials is used here without a null check, so this step relies on the caller
                // having first got true from CheckCustomCertificateValidationMode.
                host.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = new CustomCertificateValidator();
                host.Credentials.ServiceCertificate.Certificate = CertificateStore.ServiceCertificate;
            }
            finally
            {
                log.Debug("}");
            }
        }
    }
}
