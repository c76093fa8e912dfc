using System;
using System.Security.Cryptography;
using System.Text;


using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public static class AlgorithmFactory
    {
        public static AlgorithmWrapper CreateAes256Algorithm()
        {
            var result = new AlgorithmWrapper( new AesCryptoServiceProvider { KeySize = 256 } );
            return result;
        }

        public static AlgorithmWrapper CreateRSA1024Algorithm()
        {
            var result = new AlgorithmWrapper( new RSACryptoServiceProvider { KeySize = 1024 } );
            return result;
        }

        public static AlgorithmWrapper CreateRijndael256Algorithm()
        {
            var result = new AlgorithmWrapper(
                new RijndaelManaged
                {
                    KeySize = 256,
                    BlockSize = 256,
                    FeedbackSize = 256
                } );
            return result;
        }

        public static AlgorithmWrapper CreatePasswordBasedAes256Algorithm( string pwd )
        {
            using ( var md5 = MD5.Create() )
            {
                var key = new byte[32];
                var hash = md5.ComputeHash( Encoding.Unicode.GetBytes( pwd + "{KEY-SALT-PLACEHOLDER}" ) );
                Array.Copy( hash, 0, key, 0, 16 );
                hash = md5.ComputeHash( Encoding.Unicode.GetBytes( "{KEY-SALT-PLACEHOLDER}" + pwd ) );
                Array.Copy( hash, 0, key, 16, 16 );

                var iv = new byte[16];
                hash = md5.ComputeHash( Encoding.Unicode.GetBytes( "{IV-SALT-PLACEHOLDER}" ) );
                Array.Copy( hash, iv, 16 );

                var result = new AlgorithmWrapper( new AesCryptoServiceProvider
                {
                    KeySize = 256,
                    BlockSize = 128,
                    IV = iv,
                    Key = key
                } );
                return result;
            }
        }

        public static AlgorithmWrapper CreateFromString( String xmlString )
        {
            return XmlTools.ReadInOuterScope( xmlString, new AlgorithmWrapper(), ( r, w ) => w.ReadXml( r ) );
        }
    }
}
