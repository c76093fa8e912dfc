/*
 * Builds the connector's self-configuration from "ConnectorConfig.xml" in the directory of the
 * executing assembly. ReadFromFile is the only way to get an instance. The private constructor
 * first sets defaults, then recognized elements after the first SelfConfig element overwrite them,
 * and finally the connection point path is built from a fixed string. MakeConnectionPointName is
 * independent of any instance and builds the name of a connection point from a DNS name and an id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Torritix.QuickConnect.Connectors.AdConnector.PasswordHashManager;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.AdsiHelpers;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    internal class ConnectorConfig
    {
        #region Nested classes and types

        public static class ConnectionPointKeyWords
        {
            public const string CompanyName = "VERSION.CompanyName";
            public const string ProductName = "VERSION.ProductName";
            public const string ProductVersion = "VERSION.ProductVersion";

            public const string ServiceUrl = "CONFIGURATION.SERVICE_URL";
            public const string ConnectionId = "CONFIGURATION.CONNECTION_ID";
            public const string QcServiceDnsName = "CONFIGURATION.SERVICE_DNS_Name";
            public const string LastUpdated = "LastUpdated";
            public const string ReplicationGroupId = "CONFIGURATION.REPLICATION.GROUP_ID";
            public const string Site = "SITE";
            public const string ServiceId = "CONFIGURATION.SERVICE_ID";
            public const string SupportedAction = "CONFIGURATION.SUPPORTED_ACTION";
            public const string UpdatePeriod = "CONFIGURATION.UPDATE_PERIOD";
        }
        #endregion

        #region Class members and constants

        /// <summary>
        /// The two $-tokens are substituted textually by MakeConnectionPointName.
        /// </summary>
        private const string connectionPointNamePattern = "$qcServiceDnsName-$connectionId";
        /// <summary>
        /// Entries are separated by commas, and within an entry a pipe separates the name from the
        /// object type. Entries run from the System container outward, which is the reverse of the
        /// RDN order in ConnectionPointContainerRdn.
        /// </summary>
        private const string ConnectionPointPathDescriptionString = "Torritix Software|container,QuickConnect|container";
        public const string ConnectionPointRootRdn = "cn=System";
        public const string ConnectionPointContainerRdn = "cn=QuickConnect,cn=Torritix Software,cn=System";

        private string[] containerClasses;
        private IList<PathDescriptionEntry> connectionPointPathDescription;
        private PasswordHashManagerConfig passwordHashManagerConfig;
        private SchemaExtension schemaExtension;
        #endregion

        #region Constructors

        /// <summary>
        /// Defaults set here remain in force when the file lacks the corresponding element.
        /// </summary>
        private ConnectorConfig()
        {
            // This whole list is replaced, not merged, when a ContainerClasses element is read.
            this.containerClasses = new string[] { "domainDNS", "organizationalUnit", "container", "builtinDomain", "infrastructureUpdate", "msExchSystemObjectsContainer" };
            this.passwordHashManagerConfig = new PasswordHashManagerConfig();
            this.schemaExtension = new SchemaExtension();
        }
        #endregion

        #region Properties

        public IList<string> ContainerClasses
        {
            get { return this.containerClasses; }
        }

        public IList<PathDescriptionEntry> ConnectionPointPathDescription
        {
            get { return this.connectionPointPathDescription; }
        }

        public PasswordHashManagerConfig PasswordHashManagerConfig
        {
            get { return this.passwordHashManagerConfig; }
        }

        public SchemaExtension SchemaExtension
        {
            get { return this.schemaExtension; }
        }
        #endregion

        #region Public methods

        public static ConnectorConfig ReadFromFile()
        {
            ConnectorConfig config = new ConnectorConfig();

            // The path is resolved next to the assembly rather than against the working directory.
            // XmlReader.Create throws if the file is absent.
            string configFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ConnectorConfig.xml");
            using (XmlReader reader = XmlReader.Create(configFilePath))
            {
                // Without a SelfConfig element, every setting keeps its constructor default.
                if (reader.ReadToFollowing("SelfConfig"))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                case "ContainerClasses":
                                    // The value can mix ';' and ',' as separators, and empty
                                    // pieces are dropped. For example, "a;b,,c" gives { "a", "b",
                                    // "c" }. Only the whole string is trimmed, so spaces after a
                                    // separator stay in the following name.
                                    config.containerClasses = reader.ReadElementContentAsString().Trim().Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    break;
                                case "PasswordHashManager":
                                    // ReadSubtree confines the helper to this element. Disposing
                                    // the subtree reader leaves the outer reader at the element's
                                    // end, so the loop resumes after it.
                                    using (var subtreeReader = reader.ReadSubtree())
                                    {
                                        config.passwordHashManagerConfig = PasswordHashManagerConfig.ReadFromReader(subtreeReader);
                                    }
                                    break;
                                case "ClassSchemaExtension":
                                    using (var subtreeReader = reader.ReadSubtree())
                                    {
                                        // Unlike the password-hash settings, this reads into the
                                        // instance created by the constructor instead of replacing
                                        // it.
                                        config.schemaExtension.ReadClassSchemaExtension(subtreeReader);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // The path description is always derived from the constant, never from the file.
            config.connectionPointPathDescription = GetConnectionPointPathDescription();

            return config;
        }

        public static string MakeConnectionPointName(string qcServiceDnsName, Guid projectId)
        {
            string result = connectionPointNamePattern;

            // Names longer than 27 characters are cut to 24 characters plus "...", giving exactly
            // 27. For example, a 30-character name becomes 27 characters. With the 36-character
            // "D" form of the Guid and the hyphen, the result is at most 64 characters.
            if (qcServiceDnsName.Length > 27)
            {
                qcServiceDnsName = qcServiceDnsName.Substring(0, 24) + "...";
            }

            result = result.Replace("$qcServiceDnsName", qcServiceDnsName);
            result = result.Replace("$connectionId", projectId.ToString("D"));

            return result;
        }
        #endregion

        #region Private methods
        private static IList<PathDescriptionEntry> GetConnectionPointPathDescription()
        {
            List<PathDescriptionEntry> result = new List<PathDescriptionEntry>();
            string[] entries = ConnectionPointPathDescriptionString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in entries)
            {
                // The first part becomes Name and the second part becomes ObjectType.
                string[] dataArray = entry.Split(new char[] { '|' });
                PathDescriptionEntry pointPathEntry = new PathDescriptionEntry()
                {
                    Name = dataArray[0],
                    ObjectType = dataArray[1]
                };
                result.Add(pointPathEntry);
            }
            return result;
        }
        #endregion
    }
}
