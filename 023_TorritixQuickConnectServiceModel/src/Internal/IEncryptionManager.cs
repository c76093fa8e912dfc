using System;
using System.Linq;
using System.Security.Cryptography;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Algorithms an encryption manager may be built on; the order of members fixes their
    /// underlying numeric values.
    /// </summary>
    public enum AlgorithmTypes
    {
        /// <summary>
        /// Symmetric algorithm.
        /// </summary>
        Aes,
        /// <summary>
        /// Asymmetric algorithm.
        /// </summary>
        RSA,
        /// <summary>
        /// Symmetric algorithm kept as a separate choice from Aes.
        /// </summary>
        Rijndael
    }

    /// <summary>
    /// Encryption service class.
    /// </summary>
    internal interface IEncryptionManager : IDisposable
    {
        /// <summary>
        /// Encrypts a string.
        /// </summary>
        /// <param name="str">The string to encrypt</param>
        /// <returns>Encrypted String</returns>
        byte[] EncryptString(string str);

        /// <summary>
        /// Decrypts a string.
        /// </summary>
        /// <param name="bytes">byte array to decrypt</param>
        /// <returns>Sting from decrypted data.</returns>
        string DecryptToString(byte[] bytes);
    }
}
