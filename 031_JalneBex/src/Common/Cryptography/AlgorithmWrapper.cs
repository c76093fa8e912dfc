/*
 * Wraps one AES, RSA or Rijndael instance, records which kind it holds, and serializes it to and
 * from XML. Writing emits one element named after the kind, holding base64 key and IV for the
 * symmetric kinds or the RSA key XML; reading walks the elements, creates a new provider for a
 * recognized name and hands it to a private reader for that kind. The hash is the MD5 of this XML,
 * so it depends on the key material, and Dispose clears whichever algorithms are held.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace JalneBex.Common.Cryptography
{
    public class AlgorithmWrapper: IXmlSerializable, IDisposable
    {
        /// <summary>
        /// Set by each typed constructor and by ReadXml; the parameterless constructor leaves it at
        /// the enum's default value.
        /// </summary>
        AlgorithmTypes algorihtmType;
        Aes aesAlgorithm;
        RSA rsaAlgorithm;
        RijndaelManaged rijndaelAlgorithm;

        /// <summary>
        /// Creates an empty wrapper for ReadXml to fill.
        /// </summary>
        internal AlgorithmWrapper()
        {
        }

        public AlgorithmWrapper( Aes algorithm )
        {
            aesAlgorithm = algorithm;
            algorihtmType = AlgorithmTypes.Aes;
        }

        public AlgorithmWrapper( RSA algorithm )
        {
            rsaAlgorithm = algorithm;
            algorihtmType = AlgorithmTypes.RSA;
        }

        public AlgorithmWrapper( RijndaelManaged algorithm )
        {
            rijndaelAlgorithm = algorithm;
            algorihtmType = AlgorithmTypes.Rijndael;
        }

        public AlgorithmTypes AlgorithmType
        {
            get
            {
                return algorihtmType;
            }
        }

        public Aes AesAlgorithm
        {
            get
            {
                return aesAlgorithm;
            }
        }

        public RSA RSAAlgorithm
        {
            get
            {
                return rsaAlgorithm;
            }
        }

        public RijndaelManaged RijndaelAlgorithm
        {
            get
            {
                return rijndaelAlgorithm;
            }
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the XML form, which includes keys and IVs; the 16-byte MD5
        /// result becomes a 24-character base64 string.
        /// </summary>
        public String CalclulateHash()
        {
            using ( var md5 = MD5.Create() )
            {
                var xmlString = XmlTools.GetXmlRepresentation( this );
                var hash = md5.ComputeHash( Encoding.Unicode.GetBytes( xmlString ) );
                return Convert.ToBase64String( hash );
            }
        }

        /// <summary>
        /// Used to warn about element names the readers do not recognize.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();


        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads until the reader ends; each recognized element name replaces the field for that
        /// kind and sets the type.
        /// </summary>
        public void ReadXml( XmlReader reader )
        {
            while ( reader.Read() )
            {
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    switch ( reader.Name )
                    {
                    case "Aes":
                        aesAlgorithm = new AesCryptoServiceProvider();
                        algorihtmType = AlgorithmTypes.Aes;

                        // The ReadXml method group here binds to the private static overload
                        // taking an Aes, as the RSA and Rijndael cases below bind to theirs.
                        XmlTools.ReadInOuterScope( reader, aesAlgorithm, ReadXml );
                        break;

                    case "RSA":
                        rsaAlgorithm = new RSACryptoServiceProvider();
                        algorihtmType = AlgorithmTypes.RSA;

                        XmlTools.ReadInOuterScope( reader, rsaAlgorithm, ReadXml );
                        break;

                    case "Rijndael":
                        rijndaelAlgorithm = new RijndaelManaged();
                        algorihtmType = AlgorithmTypes.Rijndael;

                        XmlTools.ReadInOuterScope( reader, rijndaelAlgorithm, ReadXml );
                        break;

                    default:
                        log.Warn( "XmlNode '{0}' is unknown!", reader.Name );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the first non-null algorithm in the order AES, RSA, Rijndael; after Dispose
        /// nothing is written.
        /// </summary>
        public void WriteXml( XmlWriter writer )
        {
            if ( aesAlgorithm != null )
                WriteXml( writer, aesAlgorithm );
            else if ( rsaAlgorithm != null )
                WriteXml( writer, rsaAlgorithm );
            else if ( rijndaelAlgorithm != null )
                WriteXml( writer, rijndaelAlgorithm );
        }

        /// <summary>
        /// Skips to the Aes element, then base64-decodes every following key and iv element into
        /// the algorithm; other settings keep the defaults of a new provider.
        /// </summary>
        private static void ReadXml( XmlReader reader, Aes alg )
        {
            if ( reader.ReadToFollowing( "Aes" ) )
            {
                while ( reader.Read() )
                {
                    if ( reader.NodeType == XmlNodeType.Element )
                    {
                        switch ( reader.Name )
                        {
                        case "key":
                            alg.Key = Convert.FromBase64String( reader.ReadString() );
                            break;

                        case "iv":
                            alg.IV = Convert.FromBase64String( reader.ReadString() );
                            break;

                        default:
                            log.Warn( "XmlNode '{0}' is unknown!", reader.Name );
                            break;
                        }
                    }
                }
            }
        }

        private static void ReadXml( XmlReader reader, RSA alg )
        {
            if ( reader.ReadToFollowing( "RSA" ) )
            {
                // The whole RSA element goes to FromXmlString as text, matching the raw key XML
                // written by the RSA writer.
                alg.FromXmlString( reader.ReadOuterXml() );
            }
        }

        private static void ReadXml( XmlReader reader, RijndaelManaged alg )
        {
            if ( reader.ReadToFollowing( "Rijndael" ) )
            {
                while ( reader.Read() )
                {
                    if ( reader.NodeType == XmlNodeType.Element )
                    {
                        switch ( reader.Name )
                        {
                        case "key":
                            alg.Key = Convert.FromBase64String( reader.ReadString() );
                            break;

                        case "iv":
                            // The block size is not written; it is the IV's length (Rijndael256
                            // keys use 256-bit blocks, where the default is 128).
                            var iv = Convert.FromBase64String( reader.ReadString() );
                            alg.BlockSize = iv.Length * 8;
                            alg.IV = iv;
                            break;

                        default:
                            log.Warn( "XmlNode '{0}' is unknown!", reader.Name );
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only key and IV are written, so mode and padding come back as provider defaults.
        /// </summary>
        private static void WriteXml( XmlWriter writer, Aes alg )
        {
            writer.WriteStartElement( "Aes" );
            writer.WriteElementString( "key", Convert.ToBase64String( alg.Key ) );
            writer.WriteElementString( "iv", Convert.ToBase64String( alg.IV ) );
            writer.WriteEndElement();
        }

        private static void WriteXml( XmlWriter writer, RSA alg )
        {
            writer.WriteStartElement( "RSA" );
            // ToXmlString(true) includes the private key parameters, and WriteRaw inserts that XML
            // without escaping it.
            writer.WriteRaw( alg.ToXmlString( true ) );
            writer.WriteEndElement();
        }

        /// <summary>
        /// Block size is not written; the reader recovers it from the IV length.
        /// </summary>
        private static void WriteXml( XmlWriter writer, RijndaelManaged alg )
        {
            writer.WriteStartElement( "Rijndael" );
            writer.WriteElementString( "key", Convert.ToBase64String( alg.Key ) );
            writer.WriteElementString( "iv", Convert.ToBase64String( alg.IV ) );
            writer.WriteEndElement();
        }


        #region IDisposable Members

        /// <summary>
        /// Each held algorithm is cleared and its field nulled, so a second call does nothing and
        /// the accessors then return null.
        /// </summary>
        public void Dispose()
        {
            if ( aesAlgorithm != null )
            {
                aesAlgorithm.Clear();
                aesAlgorithm = null;
            }

            if ( rsaAlgorithm != null )
            {
                rsaAlgorithm.Clear();
                rsaAlgorithm = null;
            }

            if ( rijndaelAlgorithm != null )
            {
                rijndaelAlgorithm.Clear();
                rijndaelAlgorithm = null;
            }
        }

        #endregion
    }
}
