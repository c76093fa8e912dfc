using System;
using System.Xml;
using JalneBex.Common.Configuration;

namespace JalneBex.ServiceModel
{
    public enum EmailConfigType
    {
        Smtp,
        Exchange
    }

    /// <summary>
    /// A mail configuration of the service (IQcService.EnumerateMailConfigs / SaveMailConfig). It
    /// goes on the wire as its XML, the same layout the current service writes: an emailConfig
    /// element with an emailConfigContent child that holds the SMTP settings; an Exchange
    /// configuration has no settings.
    /// </summary>
    public class EmailConfig : IdentifiedConfigurationObject<EmailConfig>
    {
        private const string emailConfigTag = "emailConfig";
        private const string emailConfigContentTag = "emailConfigContent";
        private const string idAttributeName = "id";
        private const string configNameAttributeName = "configName";
        private const string configTypeAttributeName = "configType";
        private const string isDefaultName = "isDefault";

        private const string smtpServerName = "smtpServer";
        private const string smtpPortName = "smtpPort";
        private const string smtpUseCredentialsName = "smtpUseCredentials";
        private const string smtpUseSSL = "smtpUseSSL";
        private const string smtpUserNameName = "smtpUserName";
        private const string smtpUserPassTag = "smtpUserPass";
        private const string smtpSenderName = "smtpSender";
        private const string smtpSenderEmailName = "smtpSenderEmail";

        private bool? _isDefault;

        public EmailConfig()
        {
            ConfigName = string.Empty;
        }

        public EmailConfig(Guid id)
            : base(id)
        {
            ConfigName = string.Empty;
        }

        public string ConfigName { get; set; }

        public EmailConfigType ConfigType { get; set; }

        /// <summary>Without an explicit value, the configuration with the empty id is the default one.</summary>
        public bool IsDefault
        {
            get { return _isDefault ?? Id.Equals(Guid.Empty); }
            set { _isDefault = value; }
        }

        /// <summary>The SMTP settings; null for an Exchange configuration.</summary>
        public EmailSmtpConfig Config { get; set; }

        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                if (reader.Name == emailConfigTag)
                {
                    if (reader.MoveToAttribute(idAttributeName))
                        Id = new Guid(reader.ReadContentAsString());
                    if (reader.MoveToAttribute(configNameAttributeName))
                        ConfigName = reader.ReadContentAsString();
                    if (reader.MoveToAttribute(configTypeAttributeName))
                        ConfigType = (EmailConfigType)Enum.Parse(typeof(EmailConfigType), reader.ReadContentAsString());
                    if (reader.MoveToAttribute(isDefaultName))
                        IsDefault = bool.Parse(reader.ReadContentAsString());
                }
                else if (reader.Name == emailConfigContentTag && ConfigType == EmailConfigType.Smtp)
                {
                    Config = ReadConfigAsSmtp(reader);
                }
            }
        }

        private static EmailSmtpConfig ReadConfigAsSmtp(XmlReader reader)
        {
            var smtp = new EmailSmtpConfig();
            if (reader.MoveToAttribute(smtpServerName))
                smtp.SmtpServer = reader.ReadContentAsString();
            if (reader.MoveToAttribute(smtpPortName))
                smtp.SmtpPort = int.Parse(reader.ReadContentAsString());
            if (reader.MoveToAttribute(smtpUseCredentialsName))
                smtp.UseCredentials = bool.Parse(reader.ReadContentAsString());
            if (reader.MoveToAttribute(smtpUseSSL))
                smtp.UseSSL = bool.Parse(reader.ReadContentAsString());
            if (reader.MoveToAttribute(smtpUserNameName))
                smtp.UserName = reader.ReadContentAsString();
            if (reader.MoveToAttribute(smtpSenderName))
                smtp.SenderName = reader.ReadContentAsString();
            if (reader.MoveToAttribute(smtpSenderEmailName))
                smtp.SenderEmail = reader.ReadContentAsString();
            reader.MoveToElement();

            if (!reader.IsEmptyElement && reader.Read() && reader.NodeType == XmlNodeType.Element && reader.Name == smtpUserPassTag)
            {
                smtp.UserPasswordXml = reader.ReadInnerXml();
            }
            return smtp;
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(emailConfigTag);
            writer.WriteAttributeString(idAttributeName, Id.ToString("B"));
            writer.WriteAttributeString(configNameAttributeName, ConfigName);
            writer.WriteAttributeString(configTypeAttributeName, ConfigType.ToString());
            writer.WriteAttributeString(isDefaultName, IsDefault.ToString());

            if (ConfigType == EmailConfigType.Smtp)
            {
                WriteConfigAsSmtp(writer, Config);
            }
            else
            {
                writer.WriteStartElement(emailConfigContentTag);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteConfigAsSmtp(XmlWriter writer, EmailSmtpConfig config)
        {
            writer.WriteStartElement(emailConfigContentTag);
            writer.WriteAttributeString(smtpServerName, config.SmtpServer);
            writer.WriteAttributeString(smtpPortName, config.SmtpPort.ToString());
            writer.WriteAttributeString(smtpUseCredentialsName, config.UseCredentials.ToString());
            writer.WriteAttributeString(smtpUseSSL, config.UseSSL.ToString());
            writer.WriteAttributeString(smtpUserNameName, config.UserName);
            writer.WriteAttributeString(smtpSenderName, config.SenderName);
            writer.WriteAttributeString(smtpSenderEmailName, config.SenderEmail);
            if (!string.IsNullOrEmpty(config.UserPasswordXml))
            {
                writer.WriteStartElement(smtpUserPassTag);
                writer.WriteRaw(config.UserPasswordXml);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// SMTP settings of a mail configuration. The password stays as the service wrote it
    /// (UserPasswordXml, the content of the smtpUserPass element): this model passes it on
    /// without reading it.
    /// </summary>
    public class EmailSmtpConfig
    {
        public EmailSmtpConfig()
        {
            SmtpPort = 25;
            UseCredentials = true;
        }

        public string SmtpServer { get; set; }

        public int SmtpPort { get; set; }

        public bool UseCredentials { get; set; }

        public bool UseSSL { get; set; }

        public string UserName { get; set; }

        public string SenderName { get; set; }

        public string SenderEmail { get; set; }

        public string UserPasswordXml { get; set; }
    }
}
