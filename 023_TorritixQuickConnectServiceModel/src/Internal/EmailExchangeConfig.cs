using System.Collections.Generic;
using System.Xml;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Mail sent through Exchange under the service's own account: there is nothing to store and
    /// no secret to protect.
    /// </summary>
    public partial class EmailExchangeConfig : IEmailConfigBase
    {
        public IEnumerable<SecureParameter> GetSecureParameters()
        {
            return new SecureParameter[0];
        }
    }

    public partial class EmailConfig
    {
        private IEmailConfigBase ReadConfigAsExchange()
        {
            return new EmailExchangeConfig();
        }

        public void WriteConfigAsExchange(XmlWriter writer, EmailExchangeConfig config)
        {
            writer.WriteStartElement(emailConfigContentTag);
            writer.WriteEndElement();
        }
    }
}
