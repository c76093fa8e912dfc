/*
 * Carries the string settings that CertificateManager.FindCertificate parses to find a
 * certificate.
 */
namespace Torritix.QuickConnect.Common.SecurityUtils {
    public class CertificateReference {
        public string StoreName { get; set; }
        public string StoreLocation { get; set; }
        public string FindType { get; set; }
        public string FindValue { get; set; }
    }
}
