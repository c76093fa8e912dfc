namespace Torritix.QuickConnect.QcPasswordService {
    
    using System;

    static class CertificateStore
    {
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 ServiceCertificate
        {
            get
            {
                return serviceCertificate.Value;
            }
        }

        public static System.Security.Cryptography.X509Certificates.X509Certificate2 CACertificate
        {
            get
            {
                return caCertificate.Value;
            }
        }

        /// <summary>
        /// Loaded on first use, and only once across threads. A missing or invalid resource
        /// surfaces as an exception on first access, not at startup.
        /// </summary>
        private static Lazy<System.Security.Cryptography.X509Certificates.X509Certificate2> serviceCertificate =
            new Lazy<System.Security.Cryptography.X509Certificates.X509Certificate2>(() =>
            {
                // The embedded service certificate is loaded with an empty password.
                return new System.Security.Cryptography.X509Certificates.X509Certificate2(Torritix.QuickConnect.Server.Properties.Resources.passwordService, string.Empty, System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.DefaultKeySet);
            }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        private static Lazy<System.Security.Cryptography.X509Certificates.X509Certificate2> caCertificate =
            new Lazy<System.Security.Cryptography.X509Certificates.X509Certificate2>(() =>
            {
                // The root CA is loaded from embedded bytes, with no password or key storage
                // flags.
                return new System.Security.Cryptography.X509Certificates.X509Certificate2(Torritix.QuickConnect.Server.Properties.Resources.rootCA);
            }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
    }
}
