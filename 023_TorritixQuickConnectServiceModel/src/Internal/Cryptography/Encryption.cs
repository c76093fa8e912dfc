using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Md5HashGenerator;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Wraps one IEncryptionManager and exposes string, Base64 and connection-parameter encryption
    /// over it. Disposing releases the manager, after which every encrypt or decrypt call fails.
    /// </summary>
    public class Encryption : IDisposable
    {
        private IEncryptionManager encryptionManager;
        private static Encryption localEncryption;
        private static Encryption sharedEncryption;

        private Encryption(IEncryptionManager encryptionManager)
        {
            this.encryptionManager = encryptionManager;
        }

        /// <summary>
        /// Lazily created once per process with double-checked locking; it uses machine-scope data
        /// protection, so its output can be read only on the same machine.
        /// </summary>
        public static Encryption LocalEncryption
        {
            get
            {
                if (localEncryption == null)
                {
                    lock (typeof(Encryption))
                    {
                        if (localEncryption == null)
                            localEncryption = new Encryption(new ProtectedDataEncryption());
                    }
                }
                return localEncryption;
            }
        }

        /// <summary>
        /// Throws until ResetSharedEncryption has been called. After ResetSharedEncryption(null) it
        /// keeps throwing, because CreateNewEncryption returns null.
        /// </summary>
        public static Encryption SharedEncryption
        {
            get
            {
                if (sharedEncryption == null)
                    throw new ApplicationException("Shared Encryption is not configured");
                return sharedEncryption;
            }
        }

        /// <summary>
        /// Disposes the previous manager before replacing it, so an instance obtained earlier from
        /// SharedEncryption stops working.
        /// </summary>
        public static void ResetSharedEncryption(AlgorithmWrapper algorithmWrapper)
        {
            lock (typeof(Encryption))
            {
                if (sharedEncryption != null)
                {
                    sharedEncryption.encryptionManager.Dispose();
                }

                sharedEncryption = CreateNewEncryption(algorithmWrapper);
            }
        }

        /// <summary>
        /// Returns null for a null wrapper instead of throwing. It throws only for an algorithm
        /// type other than Aes, RSA or Rijndael.
        /// </summary>
        public static Encryption CreateNewEncryption(AlgorithmWrapper algorithmWrapper)
        {
            Encryption newEncryption = null;
            if (algorithmWrapper != null)
            {
                if (algorithmWrapper.AlgorithmType == AlgorithmTypes.Aes)
                {
                    newEncryption = new Encryption(new SymmetricEncryptionManager(algorithmWrapper.AesAlgorithm));
                }
                else if (algorithmWrapper.AlgorithmType == AlgorithmTypes.RSA)
                {
                    newEncryption = new Encryption(new RsaEncryptionManager(algorithmWrapper.RSAAlgorithm));
                }
                else if (algorithmWrapper.AlgorithmType == AlgorithmTypes.Rijndael)
                {
                    newEncryption = new Encryption(new SymmetricEncryptionManager(algorithmWrapper.RijndaelAlgorithm));
                }
                else
                {
                    throw new ArgumentException("Can't make Encryption for this algorithm");
                }
            }

            return newEncryption;
        }

        public byte[] EncryptString(string str)
        {
            return encryptionManager.EncryptString(str);
        }

        public string DecryptString(byte[] bytes)
        {
            return encryptionManager.DecryptToString(bytes);
        }

        /// <summary>
        /// Skips parameters that are already encrypted or have an empty value, so calling this
        /// twice does not encrypt a value twice.
        /// </summary>
        public void EncryptConnectionParameters(IEnumerable<ConnectionParameter> connectionParameters)
        {
            foreach (ConnectionParameter cp in connectionParameters)
            {
                if (cp.MustBeEncrypted && !cp.IsEncrypted && !String.IsNullOrEmpty(cp.Value))
                    cp.EncryptedValue = encryptionManager.EncryptString(cp.Value);
            }
        }

        /// <summary>
        /// Decrypts only parameters flagged as encrypted. EncryptedValue is left in place beside
        /// the restored Value.
        /// </summary>
        public void DecryptConnectionParameters(IEnumerable<ConnectionParameter> connectionParameters)
        {
            foreach (ConnectionParameter cp in connectionParameters)
            {
                if (cp.IsEncrypted)
                    cp.Value = encryptionManager.DecryptToString(cp.EncryptedValue);
            }
        }

        /// <summary>
        /// Returns an encrypted copy of a secure attribute: each string value is encrypted, and the
        /// copy carries the encrypted flag, so only its placeholders can be read.
        /// </summary>
        public QcAttribute EncryptQcAttribute(QcAttribute attribute)
        {
            byte[][] encryptedValues = attribute.Values.Cast<object>()
                .Select(value => encryptionManager.EncryptString(Convert.ToString(value)))
                .ToArray();
            return new QcAttribute(attribute.Name, attribute.Type, encryptedValues, true, true);
        }

        /// <summary>
        /// The reverse of EncryptQcAttribute: a secure but no longer encrypted copy holding the
        /// plain values.
        /// </summary>
        public QcAttribute DecryptQcAttribute(QcAttribute attribute)
        {
            string[] values = (attribute.EncryptedValues ?? new byte[0][])
                .Select(value => encryptionManager.DecryptToString(value))
                .ToArray();
            return new QcAttribute(attribute.Name, attribute.Type, values, true, false);
        }

        /// <summary>
        /// Encrypts in place every secure parameter of the command that is not encrypted yet; an
        /// empty value is stored as an empty encrypted value.
        /// </summary>
        public void EncryptExtension(ExtensionCommand extensionCommand)
        {
            if (extensionCommand == null)
                return;

            foreach (ExtensionParameter parameter in extensionCommand.Parameters.Concat(extensionCommand.DynamicParameters))
            {
                if (parameter.IsSecure && !parameter.IsEncrypted)
                    parameter.EncryptedValue = String.IsNullOrEmpty(parameter.Value) ? new byte[0] : encryptionManager.EncryptString(parameter.Value);
            }
        }

        /// <summary>
        /// MD5 of the string as a Guid, so a value (such as a password) can be compared with one
        /// seen before without keeping it.
        /// </summary>
        public Guid CreateMD5Hash(string str)
        {
            return new Guid(Md5HashGenerator.GetHashBytes(str ?? String.Empty));
        }

        public string EncryptToBase64String(string str)
        {
            return Convert.ToBase64String(EncryptString(str));
        }

        public string DecryptFromBase64String(string base64Str)
        {
            return DecryptString(Convert.FromBase64String(base64Str));
        }


        #region IDisposable Members

        public void Dispose()
        {
            if (encryptionManager != null)
            {
                encryptionManager.Dispose();
                encryptionManager = null;
            }
        }

        #endregion
    }
}
