/*
 * Declares algorithm choices and an internal, disposable contract that turns strings into byte
 * arrays and back.
 */
namespace JalneBex.Common.Cryptography
{
    using System;

    public enum AlgorithmTypes
    {
        Aes,
        RSA,
        Rijndael,
    }

    internal interface IEncryptionManager : IDisposable
    {
        byte[] EncryptString(string str);

        string DecryptToString(byte[] bytes);
    }
}
