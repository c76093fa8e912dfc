using System;
using System.Xml;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// A named connection parameter. Its value is held either as plain text or as encrypted bytes,
    /// and setting one invalidates the other.
    /// </summary>
    public class ConnectionParameter : ConfigurationObject<ConnectionParameter>, IConnectionParameter
    {
        #region private member variables

        private const String parameterTag = "parameter";
        private const String nameAttributeName = "name";
        private const String encryptedAttributeName = "encrypted";
        private const String encryptValueAttributeName = "encryptValue";
        private const String rawValueAttributeName = "rawValue";

        private String name = String.Empty;
        private Byte[] encryptedValue = null;

        // the following properties are set by the configuration file

        private Boolean isEncrypted = false;
        private Boolean mustBeEncrypted = false;
        private String value = String.Empty;

        #endregion



        #region ConnectionParameter Ctors

        /// <summary>
        /// ctor
        /// </summary>
        public ConnectionParameter()
        {
        }

        /// <summary>
        /// Setting encryptValue only records MustBeEncrypted. Nothing is encrypted here, and
        /// IsEncrypted stays false.
        /// </summary>
        public ConnectionParameter(String name, String value, Boolean encryptValue)
        {
            this.name = name;
            this.value = value;
            this.mustBeEncrypted = encryptValue;
        }

        #endregion

        #region public properties

        public String Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public String Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // Any string, including empty, resets the parameter to unencrypted and drops the
                // stored bytes.
                if (value == null) throw new ArgumentNullException();

                this.value = value;

                // if value is set, the encrypted value is no longer valid
                this.isEncrypted = false;
                this.encryptedValue = null;
            }
        }

        public Boolean IsEncrypted
        {
            get
            {
                return this.isEncrypted;
            }
        }

        public Byte[] EncryptedValue
        {
            get
            {
                // Only readable after encrypted bytes have been set, directly or by ReadXml.
                if (!this.IsEncrypted) throw new InvalidOperationException("value is not encrypted");

                return this.encryptedValue;
            }
            set
            {
                if (value == null) throw new ArgumentNullException();

                this.encryptedValue = value;
                this.isEncrypted = true;
                // The plain value is replaced by a mask. WriteXml then writes that mask as
                // rawValue.
                this.value = "**********";
            }
        }

        public Boolean MustBeEncrypted
        {
            get
            {
                return this.mustBeEncrypted;
            }
        }
        #endregion

        public override void ReadXml(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    String name = reader.Name;

                    switch (name)
                    {
                        case ConnectionParameter.parameterTag:
                            if (reader.MoveToAttribute(ConnectionParameter.nameAttributeName))
                            {
                                this.name = reader.ReadContentAsString();
                            }
                            // Must be read before the element text, because it decides how that
                            // text is decoded.
                            if (reader.MoveToAttribute(ConnectionParameter.encryptedAttributeName))
                            {
                                this.isEncrypted = reader.ReadContentAsBoolean();
                            }
                            if (reader.MoveToAttribute(ConnectionParameter.encryptValueAttributeName))
                            {
                                this.mustBeEncrypted = reader.ReadContentAsBoolean();
                            }

                            // The text is Base64 in both cases: raw bytes when encrypted,
                            // otherwise an encoded string. Invalid Base64 throws.
                            String value = reader.ReadString();

                            if (this.isEncrypted)
                            {
                                // Assigned through the property so that isEncrypted and the mask
                                // are set together with the bytes.
                                this.EncryptedValue = Convert.FromBase64String(value);
                            }
                            else
                            {
                                this.Value = StringUtility.Base64DecodeString(value);
                            }
                            break;
                        default:
                            log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                            break;
                    }
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(ConnectionParameter.parameterTag);

            writer.WriteAttributeString(ConnectionParameter.nameAttributeName, this.name);
            writer.WriteAttributeString(ConnectionParameter.encryptedAttributeName, System.Xml.XmlConvert.ToString(this.isEncrypted));
            writer.WriteAttributeString(ConnectionParameter.encryptValueAttributeName, System.Xml.XmlConvert.ToString(this.mustBeEncrypted));
            // ReadXml never reads rawValue; only the element text is loaded back. Values that fail
            // the check are simply left out of the attribute.
            if (XmlTools.IsValidXmlString(this.value))
            {
                writer.WriteAttributeString(ConnectionParameter.rawValueAttributeName, this.value);
            }
            
            // Mirrors ReadXml: the Base64 of the bytes when encrypted, otherwise the
            // Base64-encoded string.
            if (this.isEncrypted)
            {
                writer.WriteString(Convert.ToBase64String(this.encryptedValue));
            }
            else
            {
                writer.WriteString(StringUtility.Base64EncodeString(this.value));   
            }

            writer.WriteEndElement();
        }


        //logger
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }




}
