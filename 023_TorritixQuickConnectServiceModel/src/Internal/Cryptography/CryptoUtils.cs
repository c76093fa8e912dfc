using System;
using System.IO;
using System.Security.Cryptography;


namespace Torritix.QuickConnect.ServiceModel.Internal
{
    internal static class CryptoParameters
    {
        public static readonly byte[] SKey1 = Convert.FromBase64String( "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=" );
        public static readonly byte[] IV1 = Convert.FromBase64String( "AAAAAAAAAAAAAAAAAAAAAA==" );
        static readonly byte[] SKey2 = Convert.FromBase64String( "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=" );
        static readonly byte[] IV2 = Convert.FromBase64String( "AAAAAAAAAAAAAAAAAAAAAA==" );
    }

    internal class RsaEncryptionManager : IEncryptionManager, IDisposable
    {
        private RSA algorithm;

        public RsaEncryptionManager( RSA algorithm )
        {
            this.algorithm = algorithm;
        }

        public byte[] EncryptString( string str )
        {
            if ( str == null )
                return null;

            return algorithm.EncryptValue( System.Text.Encoding.Unicode.GetBytes( str ) );
        }

        public string DecryptToString( byte[] bytes )
        {
            if ( bytes == null )
                return null;

            return System.Text.Encoding.Unicode.GetString( algorithm.DecryptValue( bytes ) );
        }

        public void Dispose()
        {
            if ( algorithm != null )
            {
                algorithm.Clear();
            }
        }
    }

    internal class SymmetricEncryptionManager: IEncryptionManager, IDisposable
    {
        private SymmetricAlgorithm algorithm;

        public SymmetricEncryptionManager( SymmetricAlgorithm algorithm )
        {
            this.algorithm = algorithm;
        }

        #region IEncryptionManager Members

        public byte[] EncryptString( string str )
        {
            if ( str == null )
                return null;

            using ( var encryptor = algorithm.CreateEncryptor() )
            using ( var instream = new MemoryStream() )
            {
                using ( var stream = new CryptoStream( instream, encryptor, CryptoStreamMode.Write ) )
                {
                    using ( var sw = new StreamWriter( stream ) )
                    {
                        sw.Write( str );
                    }
                }

                var result = instream.ToArray();
                return result;
            }
        }

        public string DecryptToString( byte[] bytes )
        {
            if ( bytes == null )
                return null;

            using ( var decryptor = algorithm.CreateDecryptor() )
            using ( var instream = new MemoryStream( bytes ) )
            using ( var stream = new CryptoStream( instream, decryptor, CryptoStreamMode.Read ) )
            using ( var sr = new StreamReader( stream ) )
            {
                var result = sr.ReadToEnd();
                return result;
            }
        }

        public void Dispose()
        {
            if ( algorithm != null )
            {
                algorithm.Clear();
            }
        }

        #endregion
    }
}
