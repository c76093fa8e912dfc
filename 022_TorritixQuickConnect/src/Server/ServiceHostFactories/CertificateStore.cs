using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Torritix.QuickConnect.Server.Properties;

namespace Torritix.QuickConnect.Server.ServiceHostFactories
{
    /// <summary>
    /// Holds the embedded service and root certificates, each loaded once on first use and shared
    /// across threads.
    /// </summary>
    internal static class CertificateStore
    {
        public static X509Certificate2 ServiceCertificate
        {
            get { return serviceCertificate.Value; }
        }

        public static X509Certificate2 CACertificate
        {
            get { return caCertificate.Value; }
        }

        /// <summary>
        /// The service certificate is read from resources with an empty password into the default
        /// key set.
        /// </summary>
        private static Lazy<X509Certificate2> serviceCertificate 
            = new Lazy<X509Certificate2>(() => new X509Certificate2(Resources.passwordService, string.Empty, X509KeyStorageFlags.DefaultKeySet),
                                         LazyThreadSafetyMode.ExecutionAndPublication);
        private static Lazy<X509Certificate2> caCertificate 
            = new Lazy<X509Certificate2>(() => new X509Certificate2(Resources.rootCA),
                                         LazyThreadSafetyMode.ExecutionAndPublication);
    }
}
