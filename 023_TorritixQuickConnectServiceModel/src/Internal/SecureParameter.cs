using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal ;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// secure xml serializable parameter
    /// </summary>
    public class SecureParameter : IXmlSerializable
    {
        public const string parameterTag = "secureParameter";
        private const string isEncryptedAttributeName = "isEncrypted";
       
        private bool _isEncrypted;
        private string _value;
        private byte[] _encryptedValue;

        public SecureParameter()
        {
        }

        /// <summary>
        /// causes automatically switch to unencrypted state (IsEncrypted == false)
        /// </summary>
        public string Value 
        {
            get
            {
                return _value;
            }
            set 
            {
                _value = value; 
                _encryptedValue = null;
                _isEncrypted = false;
            }
        }

        /// <summary>
        /// returns true if EncryptedValue contains encripted value
        /// </summary>
        public bool IsEncrypted
        {
            get { return _isEncrypted; }
        }

        /// <summary>
        /// causes state to switch to encrypted state (IsEncrypted == true)
        /// if set null puts this in encrypted but empty state
        /// </summary>
        public byte[] EncryptedValue
        {
            get
            {
                if (_isEncrypted == false)
                    throw new InvalidOperationException("value is not encrypted");
                 
                return _encryptedValue;
            }
            // A null or zero-length array still marks the value encrypted but empty, which IsEmpty
            // then reports. Otherwise Value becomes a masked placeholder, never the plain text.
            set
            {
                if (value == null || value.Length == 0)
                {
                    // usually we'll need to store/compare the last value but i can't see why
                    // in this case so we null everything
                    _encryptedValue = null;
                    _value = null;
                }
                else
                {
                    _encryptedValue = value;
                    _value = "**********";
                }

                _isEncrypted = true;
                return;
            }
        }

        /// <summary>
        /// returns true if secure string is not encrypted and has not value or
        /// if encrypted but has 0 length array.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // EncryptedValue is read only in the encrypted branch, so its getter never throws
                // here.
                return (_isEncrypted && (EncryptedValue == null || EncryptedValue.Length == 0)) ||
                       (_isEncrypted == false && string.IsNullOrEmpty(Value));
            }
        }

        /// <summary>
        /// isEncrypted must be read before the text, because it decides whether the text is decoded
        /// as raw Base64 bytes or as a Base64-encoded string.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int depth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    reader.Read();
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case parameterTag:
                            if(reader.MoveToAttribute(isEncryptedAttributeName))
                                _isEncrypted = reader.ReadContentAsBoolean();
                            // ReadString moves back to the element and reads its text content.
                            string readvalue = reader.ReadString();
                            if(_isEncrypted)
                                EncryptedValue = Convert.FromBase64String(readvalue);
                            else
                                Value = StringUtility.Base64DecodeString(readvalue);
                            break;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(parameterTag);
            writer.WriteAttributeString(isEncryptedAttributeName,XmlConvert.ToString(_isEncrypted));
            
            // Both forms are written as Base64, so the XML never holds the plain text directly.
            if (_isEncrypted)
            {
                writer.WriteString(Convert.ToBase64String(_encryptedValue ?? new byte[0]));
            }
            else
            {
                writer.WriteString(StringUtility.Base64EncodeString(_value));
            }

            writer.WriteEndElement();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
    }
}
