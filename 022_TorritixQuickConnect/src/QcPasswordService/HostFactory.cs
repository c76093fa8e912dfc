using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.QcPasswordService;
using Managers = Torritix.QuickConnect.Server.Managers;
using Providers = Torritix.QuickConnect.Server.Providers;
using static Torritix.QuickConnect.Server.Managers;
using static Torritix.QuickConnect.Server.Providers;
using System.IdentityModel.Selectors;
using System.ServiceModel.Security;
using Torritix.QuickConnect.Common.SecurityUtils;
using System;

namespace Torritix.QuickConnect.QcPasswordService
{
	/// <summary>
	/// This class create web service
	/// </summary>
	/// <example></example>
	static class HostFactory
	{
        public static ServiceHost CreateQcPasswordServiceServiceHost()
        {
            ServiceHost host = new ServiceHost(new Server.QcPasswordServiceImpl());
            // Default authentication is set up only when the configuration already asks for custom
            // client certificate validation; any other mode is left as configured.
            if ((host.Credentials != null) &&
                (host.Credentials.ClientCertificate.Authentication.CertificateValidationMode == X509CertificateValidationMode.Custom))
            {
                MakeDefaultAuthentication(host);
            }

            return host;
        }

        static void MakeDefaultAuthentication(ServiceHost host)
        {
            try
            {
                log.Debug("{");
                // A configured certificate reference switches to pinned-thumbprint validation;
                // with none, the embedded certificates and root CA are used.
                CertificateReference certReference = Managers.PasswordSettingsManager.CertificateReference;
                if (certReference != null)
                {
                    log.Debug("Use Custom Certificate");
                    System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
                    try
                    {
                        // A lookup failure is logged and treated like a certificate not found, so
                        // both cases end in the exception below.
                        cert = CertificateManager.FindCertificate(certReference);
                    }
                    catch (Exception ex)
                    {
                        log.ErrorException(String.Empty, ex);
                    }

                    if (cert == null)
                    {
                        // Throwing here stops host creation instead of starting the service
                        // without the configured certificate.
                        throw new ApplicationException("Can't find Custom Certificate with specified parameters");
                    }

                    host.Credentials.ServiceCertificate.Certificate = cert;
                    host.Credentials.ClientCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                    // The client must present the same certificate as the service, matched by
                    // thumbprint, and the configured revocation mode is kept.
                    host.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = new ThumbprintCertificateValidator(cert.Thumbprint, host.Credentials.ClientCertificate.Authentication.RevocationMode);
                }
                else
                {
                    log.Debug("Use Default Certificate");
                    host.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = new CustomCertificateValidator();
                    host.Credentials.ServiceCertificate.Certificate = CertificateStore.ServiceCertificate;
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        static readonly Logger log = LogManager.GetCurrentClassLogger();
	}

	class CustomCertificateValidator : X509CertificateValidator
	{
		public override void Validate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
		{
			//Get the CA certificate in cert
			var caCertificate = CertificateStore.CACertificate;

			//Create a chain
			var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
			//Set the chain policy.
			chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
			//Add our CA certificate to the extra store 
			chain.ChainPolicy.ExtraStore.Add(caCertificate);

            // Any chain status other than the embedded root being untrusted by the machine rejects
            // the certificate; the chain length and the root's thumbprint are checked below.
            chain.Build(certificate);
            foreach (var status in chain.ChainStatus)
            {
                if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError && status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot)
                    throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Certificate is not recognized as valid");
            }

            // Fewer than two elements means no issuer was found above the client certificate.
            if (chain.ChainElements.Count < 2)
            {
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Certificate was not issued by a trusted issuer");
            }

            // The last element is the chain root; it must be the embedded CA, so a chain ending at
            // any other root is rejected.
            if (chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint != caCertificate.Thumbprint)
            {
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Certificate is not recognized as valid");
            }
		}
	}

    class ThumbprintCertificateValidator : X509CertificateValidator
    {
        public ThumbprintCertificateValidator(string thumbprint, System.Security.Cryptography.X509Certificates.X509RevocationMode revocationMode)
        {
            // The thumbprint is trimmed and later compared case-insensitively, so extra spaces or
            // a different letter case in the configured value still match.
            this.thumbprint = thumbprint.Trim();
            this.revocationMode = revocationMode;
        }

        public override void Validate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
            chain.ChainPolicy.RevocationMode = revocationMode;

            // The chain must build under the machine's trust and the given revocation mode before
            // the thumbprint is checked.
            bool isValid = chain.Build(certificate);
            if (!isValid)
            {
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Certificate was not issued by a trusted issuer");
            }

            if (!String.Equals(certificate.Thumbprint.Trim(), thumbprint, StringComparison.OrdinalIgnoreCase))
            {
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Certificate is not recognized as valid");
            }
        }

        string thumbprint;
        System.Security.Cryptography.X509Certificates.X509RevocationMode revocationMode;
    }
}
