/*
 * Extends the client factory with credential setup for user name connections. SetOptions fills a
 * ClientCredentials object with the bundled client certificate and custom server-certificate
 * validation without revocation checks, plus the user name and password from the connection
 * parameters. Each step returns early when the credentials object is null.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal.Cert;

namespace Torritix.QuickConnect.ServiceModel
{
    internal class QcServiceClientFactoryEx : QcServiceClientFactory
    {
        private QcServiceConnectionParameters ConnectionParameters { get; set; }

        public QcServiceClientFactoryEx(QcServiceConnectionParameters connectionParameters)
        {
            ConnectionParameters = connectionParameters;                        
        }        
        
        /// <summary>
        /// SetBehavior and SetValidator must both run: Custom mode makes the credentials consult
        /// the validator object that SetValidator installs.
        /// </summary>
        private void SetOptions(ClientCredentials clientCredentials)
        {
            SetSertificate(clientCredentials);
            SetBehavior(clientCredentials);
            SetValidator(clientCredentials);
            SetUserName(clientCredentials);            
        }

        private void SetUserName(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null) return;

            // Credentials are filled in only for a non-empty user name. The stored password is
            // converted to a plain string before assignment.
            if (!string.IsNullOrEmpty(ConnectionParameters.UserName))
            {
                clientCredentials.UserName.UserName = ConnectionParameters.UserName;
                clientCredentials.UserName.Password = ConvertationManager.ConvertToString(ConnectionParameters.UserPassword);
            }
        }

        private static void SetBehavior(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null) return;

            // Revocation is also skipped here, matching CustomCertificateValidator, which builds
            // its chain with NoCheck.
            clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            clientCredentials.ServiceCertificate.Authentication.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
        }

        private static void SetValidator(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null) return;
            clientCredentials.ServiceCertificate.Authentication.CustomCertificateValidator = new CustomCertificateValidator();
        }

        private static void SetSertificate(ClientCredentials clientCredentials)
        {
            if (clientCredentials == null) return;
            clientCredentials.ClientCertificate.Certificate = CertificateStore.ClientCertificate;
        }    
    }
}
