using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;
using Torritix.QuickConnect.Server.Properties;


namespace Torritix.QuickConnect.Server.ServiceHostFactories
{
    /// <summary>
    /// Accepts a client certificate only if its chain ends at the embedded root certificate.
    /// </summary>
    internal class CustomCertificateValidator : X509CertificateValidator
    {
        public override void Validate(X509Certificate2 certificate)
        {
            X509Certificate2 caCertificate = CertificateStore.CACertificate;
            

            X509Chain chain = new X509Chain();
            // Revocation is not checked, so chain building does not depend on reaching revocation
            // servers.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.ExtraStore.Add(caCertificate);
            chain.Build(certificate);
            // A chain of fewer than two elements means no issuer was found, such as for a
            // self-signed certificate.
            if (chain.ChainElements.Count < 2)
            {
                throw new SecurityTokenValidationException("Certificate was not issued by a trusted issuer");
            }

            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                // UntrustedRoot is tolerated because the embedded root is not in the machine trust
                // store; the thumbprint check below pins it instead.
                if (status.Status != X509ChainStatusFlags.NoError && status.Status != X509ChainStatusFlags.UntrustedRoot)
                {
                    throw new SecurityTokenValidationException("Certificate is not recognized as valid");
                }
            }

            if (chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint != caCertificate.Thumbprint)
            {
                throw new SecurityTokenValidationException("Certificate is not recognized as valid");
            }
        }
    }
}
