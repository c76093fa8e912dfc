/*
 * Validates a peer certificate by building a chain that must end at the bundled root certificate,
 * whether or not the machine trusts that root. The checks run in order: chain status, then chain
 * length, then the thumbprint of the top element. Each failure throws
 * SecurityTokenValidationException, which rejects the certificate.
 */
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;
using System.Linq;

namespace Torritix.QuickConnect.ServiceModel.Internal.Cert
{
    internal class CustomCertificateValidator : X509CertificateValidator
    {
        public override void Validate(X509Certificate2 certificate)
        {
            X509Certificate2 rootCertificate = CertificateStore.CACertificate;
            X509Chain chain = new X509Chain();
            // Revocation is not checked. Adding the root to ExtraStore lets the chain builder
            // reach it even when no machine store holds it, which is why UntrustedRoot is
            // tolerated below.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.ExtraStore.Add(rootCertificate);

            // Any chain status other than the bundled root being untrusted by the machine rejects
            // the certificate; the two checks below then confirm chain length and the top element.
            chain.Build(certificate);
            if (chain.ChainStatus.Any(s => s.Status != X509ChainStatusFlags.NoError && s.Status != X509ChainStatusFlags.UntrustedRoot))
            {
                throw new SecurityTokenValidationException("Certificate is not recognized as valid");
            }

            // A self-signed certificate, including the root itself, builds a one-element chain and
            // is rejected here.
            if (chain.ChainElements.Count < 2)
            {
                throw new SecurityTokenValidationException("Certificate was not issued by a trusted issuer");
            }

            // The last element is the top of the chain. Matching its thumbprint pins the chain to
            // the bundled root, so a chain ending at any other root the machine trusts still
            // fails.
            if (chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint != rootCertificate.Thumbprint)
            {
                throw new SecurityTokenValidationException("Certificate is not recognized as valid");
            }
        }
    }
}
