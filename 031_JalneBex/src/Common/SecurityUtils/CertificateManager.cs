/*
 * Looks up one X.509 certificate in a Windows certificate store from the text fields of a
 * CertificateReference. It parses store name, store location and find type into their enums, opens
 * the store read-only and searches it. The result is the first match, or null when nothing
 * matches.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using NLog;

namespace JalneBex.Common.SecurityUtils
{
    public static class CertificateManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static X509Certificate2 FindCertificate(CertificateReference certificateReference)
        {
            // Check StoreName
            if(string.IsNullOrEmpty(certificateReference.StoreName))
            {
                throw new CertificateLoadException("Certificate Store is empty");
            }
            // Enum.Parse ignores case, so "my" and "My" both select StoreName.My. An unknown name
            // throws ArgumentException rather than CertificateLoadException.
            var storeName = (StoreName)Enum.Parse(typeof(StoreName), certificateReference.StoreName, true);

            // Check StoreLocation
            if (string.IsNullOrEmpty(certificateReference.StoreLocation))
            {
                throw new CertificateLoadException("Certificate StoreLocation is empty");
            }
            var storeLocation = (StoreLocation)Enum.Parse(typeof(StoreLocation), certificateReference.StoreLocation, true);

            // Check FindType
            if (string.IsNullOrEmpty(certificateReference.FindType))
            {
                throw new CertificateLoadException("Certificate FindType is empty");
            }
            // FindType must be an X509FindType member name, for example FindByThumbprint.
            var findType = (X509FindType)Enum.Parse(typeof(X509FindType), certificateReference.FindType, true);
            
            if (string.IsNullOrEmpty(certificateReference.FindType))
            {
                throw new CertificateLoadException("Certificate FindValue is empty");
            }
            var findValue = certificateReference.FindValue;

            if (log.IsDebugEnabled)
                log.Debug("try to find Certificate (storeLocation = '{0}', storeName = '{1}', findType = '{2}', findValue='{3}')", storeLocation,
                          storeName, findType, findValue);

            X509Store store = null;
            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);

                // Passing false for validOnly returns matching certificates without filtering out
                // invalid ones.
                X509Certificate2Collection col = store.Certificates.Find(findType, findValue, false);
                if(0 < col.Count)
                {
                    log.Debug("Certificate was found");
                    // When several certificates match, the first one in the collection is
                    // returned.
                    return col[0];
                }
            }
            finally
            {
                // Closes the store on every path, both after a successful return and after a
                // thrown exception.
                if (store != null)
                    store.Close();
            }
            log.Debug("No Certificate with specified parameters is found");
            // No match is reported by returning null rather than by an exception, so callers must
            // check the result.
            return null;
        }

    }
}
