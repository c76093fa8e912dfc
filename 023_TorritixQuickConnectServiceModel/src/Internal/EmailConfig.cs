/*
 * Stores one named mail-server configuration, identified by a Guid, and moves it to and from XML.
 * The outer emailConfig element carries the id, name, type and default flag as attributes. A
 * nested emailConfigContent element carries the settings for the chosen type, which are read into
 * an EmailSmtpConfig or an EmailExchangeConfig. The type attribute has to be read before the
 * content element, because ConfigType alone decides how that content is parsed and written.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// type for e-mail server configuration
    /// </summary>
    public partial class EmailConfig : IdentifiedConfigurationObject<EmailConfig>
    {
        // xml nodes name
        private const string emailConfigTag = "emailConfig";
        private const string emailConfigContentTag = "emailConfigContent";
        private const string idAttributeName = "id";
        private const string configNameAttributeName = "configName";
        private const string configTypeAttributeName = "configType";
        private const string isDefaultName = "isDefault";

        //smtp details nodes
        private const string smtpServerName = "smtpServer";
        private const string smtpPortName = "smtpPort";
        private const string smtpUseCredentialsName = "smtpUseCredentials";
        private const string smtpUseSSL = "smtpUseSSL";
        private const string smtpUserNameName = "smtpUserName";
        private const string smtpUserPassTag = "smtpUserPass";
        private const string smtpSenderName = "smtpSender";
        private const string smtpSenderEmailName = "smtpSenderEmail";

        private string _configName = string.Empty;
        private EmailConfigType _configType;
        /// <summary>
        /// Null means the default flag was never set; IsDefault then falls back to comparing Id
        /// with Guid.Empty.
        /// </summary>
        private bool? _isDefault;

        /// <summary>
        /// Holds the type-specific settings; WriteXml casts it to the class matching _configType.
        /// </summary>
        private IEmailConfigBase _config;

        #region constructors

        public EmailConfig()
            : base()
        {
        }

        public EmailConfig(Guid id)
            : base(id)
        {
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets configuration name
        /// </summary>
        public string ConfigName
        {
            get { return _configName; }
            set { _configName = value; }
        }

        public EmailConfigType ConfigType
        {
            get { return _configType; }
            set { _configType = value; }
        }

        public bool IsDefault
        {
            get 
            {
                // For an unset flag, a config whose Id is Guid.Empty counts as the default and any
                // other Id does not.
                if(_isDefault == null)
                    return Id.Equals(Guid.Empty);
                return (bool) _isDefault; 
            } 
            set { _isDefault = value; }
        }

        public IEmailConfigBase Config
        {
            get { return _config; }
            set { _config = value; }
        }

        #endregion

        #region Xml serialization methods

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // Attributes are read from the emailConfig element itself, and one that is
                        // absent leaves the current value. new Guid accepts the braced "B" form
                        // that WriteXml produces, Enum.Parse throws on an unknown type name, and
                        // bool.Parse accepts the "True"/"False" text that bool.ToString writes.
                        case emailConfigTag:
                            if (reader.MoveToAttribute(idAttributeName))
                            {
                                Id = new Guid(reader.ReadContentAsString());
                            }

                            if (reader.MoveToAttribute(configNameAttributeName))
                                ConfigName = reader.ReadContentAsString();

                            if(reader.MoveToAttribute(configTypeAttributeName))
                                ConfigType = (EmailConfigType)Enum.Parse(typeof(EmailConfigType),reader.ReadContentAsString());

                            if(reader.MoveToAttribute(isDefaultName))
                                IsDefault = bool.Parse(reader.ReadContentAsString());

                            break;

                        case emailConfigContentTag:
                            // ConfigType is already set here, because the type attribute sits on
                            // the enclosing element and is read first. For a type other than Smtp
                            // or Exchange the content is ignored and _config keeps its value.
                            switch (ConfigType)
                            {
                                case EmailConfigType.Smtp:
                                    _config = ReadConfigAsSmtp(reader);
                                    break;
                                case EmailConfigType.Exchange:
                                    _config = ReadConfigAsExchange();
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private IEmailConfigBase ReadConfigAsSmtp(XmlReader reader)
        {
            // Starts from EmailSmtpConfig's defaults, port 25 and credentials on, so any attribute
            // missing from the content element keeps that default.
            EmailSmtpConfig smtp = new EmailSmtpConfig();
            if (reader.MoveToAttribute(smtpServerName))
            {
                smtp.SmtpServer = reader.ReadContentAsString();
            }

            if (reader.MoveToAttribute(smtpPortName))
            {
                smtp.SmtpPort = int.Parse(reader.ReadContentAsString());
            }

            if (reader.MoveToAttribute(smtpUseCredentialsName))
            {
                smtp.UseCredentials = bool.Parse(reader.ReadContentAsString());
            }

            if (reader.MoveToAttribute(smtpUseSSL))
            {
                smtp.UseSSL = bool.Parse(reader.ReadContentAsString());
            }

            if (reader.MoveToAttribute(smtpUserNameName))
            {
                smtp.UserName = reader.ReadContentAsString();
            }

            if (reader.MoveToAttribute(smtpSenderName))
            {
                smtp.SenderName = reader.ReadContentAsString();
            }

            if (reader.MoveToAttribute(smtpSenderEmailName))
            {
                smtp.SenderEmail = reader.ReadContentAsString();
            }

            // Moves back from the last attribute to the element so that IsEmptyElement describes
            // the element. One Read then steps to the first child, and the password is parsed only
            // if that very node is an smtpUserPass element.
            reader.MoveToElement();

            // reading user password
            if (!reader.IsEmptyElement && reader.Read() && reader.NodeType == XmlNodeType.Element && reader.Name == smtpUserPassTag)
            {
                smtp.UserPassword = XmlTools.CreateFromReader<SecureParameter>(reader);
            }

            return smtp;
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(emailConfigTag);
            // The "B" format writes the Guid in braces with hyphens, a form new Guid reads back in
            // ReadXml.
            writer.WriteAttributeString(idAttributeName, Id.ToString("B"));
            writer.WriteAttributeString(configNameAttributeName, _configName);
            writer.WriteAttributeString(configTypeAttributeName,_configType.ToString());
            // Writes the computed IsDefault, so an unset flag is stored explicitly and is no
            // longer tied to Id after a round trip.
            writer.WriteAttributeString(isDefaultName,IsDefault.ToString());

            // write config type specific configuration
            switch (_configType)
            {
                    // Only Smtp and Exchange produce an emailConfigContent element; for any other
                    // type the emailConfig element is written without one.
                    case EmailConfigType.Smtp:
                        WriteConfigAsSmtp(writer,_config as EmailSmtpConfig);
                     break;

                    case EmailConfigType.Exchange:
                        WriteConfigAsExchange(writer, _config as EmailExchangeConfig);
                     break;
            }

            writer.WriteEndElement();
        }
    
        public void WriteConfigAsSmtp(XmlWriter writer, EmailSmtpConfig config)
        {
            writer.WriteStartElement(emailConfigContentTag);
            writer.WriteAttributeString(smtpServerName,config.SmtpServer);
            writer.WriteAttributeString(smtpPortName,config.SmtpPort.ToString());
            writer.WriteAttributeString(smtpUseCredentialsName,config.UseCredentials.ToString());
            writer.WriteAttributeString(smtpUseSSL,config.UseSSL.ToString());
            writer.WriteAttributeString(smtpUserNameName,config.UserName);
            writer.WriteAttributeString(smtpSenderName,config.SenderName);
            writer.WriteAttributeString(smtpSenderEmailName,config.SenderEmail);
            // write user password if only exists
            if (!config.UserPassword.IsEmpty)
            {
                // The password element is written only when SecureParameter.IsEmpty is false, that
                // is, when it holds a non-empty plain value or non-empty encrypted bytes.
                // ReadConfigAsSmtp expects it as the content element's first child.
                writer.WriteStartElement(smtpUserPassTag);
                config.UserPassword.WriteXml(writer);
                writer.WriteEndElement();
            }
        
            writer.WriteEndElement();

        }
        
        #endregion
    }
}
