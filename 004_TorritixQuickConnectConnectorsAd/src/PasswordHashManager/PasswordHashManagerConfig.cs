namespace Torritix.QuickConnect.Connectors.AdConnector.PasswordHashManager
{
    using System.Xml;

    /// <summary>
    /// The PasswordHashManager element of ConnectorConfig.xml's SelfConfig:
    /// &lt;PasswordHashManager&gt;&lt;Enable&gt;true&lt;/Enable&gt;&lt;PwdHashAttribute&gt;..&lt;/PwdHashAttribute&gt;&lt;PwdHashAttributeDisplayName&gt;..&lt;/PwdHashAttributeDisplayName&gt;&lt;/PasswordHashManager&gt;.
    /// Off unless the file enables it.
    /// </summary>
    internal class PasswordHashManagerConfig
    {
        public PasswordHashManagerConfig()
        {
            PwdHashAttribute = "qcPasswordHash";
            PwdHashAttributeDisplayName = "Password hash";
        }

        public bool Enable { get; private set; }

        /// <summary>Name of the attribute that carries the captured password hash of a user.</summary>
        public string PwdHashAttribute { get; private set; }

        public string PwdHashAttributeDisplayName { get; private set; }

        public static PasswordHashManagerConfig ReadFromReader(XmlReader reader)
        {
            var config = new PasswordHashManagerConfig();
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;
                switch (reader.Name)
                {
                    case "Enable":
                        config.Enable = XmlConvert.ToBoolean(reader.ReadElementContentAsString().Trim().ToLowerInvariant());
                        break;
                    case "PwdHashAttribute":
                        config.PwdHashAttribute = reader.ReadElementContentAsString().Trim();
                        break;
                    case "PwdHashAttributeDisplayName":
                        config.PwdHashAttributeDisplayName = reader.ReadElementContentAsString().Trim();
                        break;
                }
            }
            return config;
        }
    }
}
