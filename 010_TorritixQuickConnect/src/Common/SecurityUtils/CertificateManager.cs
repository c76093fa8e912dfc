/*
 * Finds an X509 certificate from string settings. The store name, store location and find type are
 * parsed into their enums, then the store is opened read-only and searched, and the first match or
 * null is returned.
 */
namespace Torritix.QuickConnect.Common.SecurityUtils {
    using System;
    using System.Security.Cryptography.X509Certificates;

    public static class CertificateManager {
        #region logger
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger(); 
        #endregion

        /// <summary>
        /// search certificate in local store by specified reference
        /// </summary>
        /// <param name="certificateReference">set of properties needed to find a certificate</param>
        /// <returns>specified certificate or null, if no one found</returns>
        public static X509Certificate2 FindCertificate(CertificateReference certificateReference) {
            // get params
            if (String.IsNullOrEmpty(certificateReference.StoreName)) {
                throw new CertificateLoadException("Certificate Store is empty");
            }
            // Parsing ignores case, so my matches StoreName.My; an unknown name throws
            // ArgumentException, not CertificateLoadException.
            StoreName storeName = (StoreName)Enum.Parse(typeof(StoreName), certificateReference.StoreName, true);

            if (String.IsNullOrEmpty(certificateReference.StoreLocation)) {
                throw new CertificateLoadException("Certificate StoreLocation is empty");
            }
            StoreLocation storeLocation = (StoreLocation)Enum.Parse(typeof(StoreLocation), certificateReference.StoreLocation, true);

            if (String.IsNullOrEmpty(certificateReference.FindType)) {
                throw new CertificateLoadException("Certificate FindType is empty");
            }
            // FindType must name an X509FindType member such as FindByThumbprint, which then
            // decides how FindValue is read.
            X509FindType findType = (X509FindType)Enum.Parse(typeof(X509FindType), certificateReference.FindType, true);

            if (String.IsNullOrEmpty(certificateReference.FindType)) {
                throw new CertificateLoadException("Certificate FindValue is empty");
            }
            String findValue = certificateReference.FindValue;

            // The guard skips formatting the message when debug logging is off.
            if (log.IsDebugEnabled) {
                log.Debug("try to find Certificate (storeLocation = '{0}', storeName = '{1}', findType = '{2}', findValue='{3}')", storeLocation, storeName, findType, findValue);
            }

            // try to find certificate
            X509Store store = null;
            try {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted certificates match as well.
                X509Certificate2Collection certs_found = store.Certificates.Find(findType, findValue, false);
                if (certs_found.Count > 0) {
                    log.Debug("Certificate was found");
                    // When several certificates match, only the first in the collection is
                    // returned.
                    return certs_found[0];
                }
            } finally {
                // The store is closed on every path, including the early return and exceptions
                // from Open or Find.
                if (store != null) {
                    store.Close();
                }
            }

            log.Debug("No Certificate with specified parameters is found");

            // wasn't found
            return null;
        }
    }
}
