using System.Security.Cryptography;
using System.Text;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Encrypts with Windows DPAPI in LocalMachine scope, using CryptoParameters.IV1 as extra
    /// entropy. Decryption therefore needs the same machine and the same entropy bytes.
    /// </summary>
    internal class ProtectedDataEncryption : IEncryptionManager
    {
        public byte[] EncryptString(string str)
        {
            // Null passes through as null in both directions, so an unset value stays unset.
            if (str == null) return null;
            // Convert string to UTF-16 bytes
            byte[] unicodeBytes = Encoding.Unicode.GetBytes(str);
            // Encrypt variable with a common key for local machine
            byte[] encryptedBytes = ProtectedData.Protect(unicodeBytes, CryptoParameters.IV1,
                DataProtectionScope.LocalMachine);
            return encryptedBytes;
        }

        /// <summary>
        /// A wrong entropy or data from another machine makes Unprotect throw
        /// CryptographicException.
        /// </summary>
        public string DecryptToString(byte[] bytes)
        {
            if (bytes == null) return null;
            // Decrypt variable 
            byte[] unicodeBytes = ProtectedData.Unprotect(bytes, CryptoParameters.IV1, 
                DataProtectionScope.LocalMachine);
            // Convert from UTF-16 bytes to string.
            string decodedValue = Encoding.Unicode.GetString(unicodeBytes);
            
            return decodedValue;
        }

        public void Dispose()
        {
        }
    }
}
