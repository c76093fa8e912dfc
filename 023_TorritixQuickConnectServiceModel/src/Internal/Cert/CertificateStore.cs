/*
 * Loads three certificates from embedded resources on first use and returns the same instance on
 * every later read. Each Lazy uses ExecutionAndPublication, so concurrent first callers run the
 * constructor once. An exception thrown while loading is cached by Lazy and thrown again on every
 * later read.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Torritix.QuickConnect.ServiceModel.Internal.Cert
{
    internal static class CertificateStore
    {
        /// <summary>
        /// This is the only load that passes a password argument and key storage flags. Its value
        /// is the client certificate that QcServiceClientFactoryEx assigns to the client
        /// credentials.
        /// </summary>
        private static Lazy<X509Certificate2> clientCertificate = new Lazy<X509Certificate2>(() => new X509Certificate2(Properties.Resources.captureAgentService, string.Empty, X509KeyStorageFlags.DefaultKeySet), LazyThreadSafetyMode.ExecutionAndPublication);
        private static Lazy<X509Certificate2> serviceCertificate = new Lazy<X509Certificate2>(() => new X509Certificate2(Properties.Resources.qcService), LazyThreadSafetyMode.ExecutionAndPublication);
        private static Lazy<X509Certificate2> caCertificate = new Lazy<X509Certificate2>(() => new X509Certificate2(Properties.Resources.rootCA), LazyThreadSafetyMode.ExecutionAndPublication);

        public static X509Certificate2 ClientCertificate { get { return clientCertificate.Value; } }
        public static X509Certificate2 ServiceCertificate { get { return serviceCertificate.Value; } }
        public static X509Certificate2 CACertificate { get { return caCertificate.Value; } }
    }   
}
