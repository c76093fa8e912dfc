/*
 * Builds ArsConnectorConfig instances in two ways. The default provider uses a fixed list of
 * container classes and parses a fixed path description string. The file provider starts from the
 * default result and swaps in the container classes read from ConnectorConfig.xml beside the
 * running assembly. Every ArsConfigProviders getter returns a new provider on each access.
 */
namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System.Xml;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    using Connectors.AdsiConnector;
    using Torritix.QuickConnect.AdsiHelpers;

    public static class ArsConfigProviders
    {
        public static IConnectorConfigProvider DefaultConfigProvider
        {
            get
            {
                return new DefaultConfigProvider();
            }
        }

        public static IConnectorConfigProvider FileConfigProvider
        {
            get
            {
                return new FileConfigProvider();
            }
        }
    }
    class DefaultConfigProvider : IConnectorConfigProvider
    {
        // $DisplayName|$ObjectType{,$DisplayName|$ObjectType}
        private const string ConnectionPointPathDescriptionString = "Torritix Software|container,QuickConnect|container";

        public ArsConnectorConfig GetConnectorConfig()
        {
            return new ArsConnectorConfig()
                        {
                            containerClasses = new string[] { "domainDNS", "organizationalUnit", "container", "builtinDomain", "infrastructureUpdate", "msExchSystemObjectsContainer", "organization" },
                            connectionPointPathDescription = GetConnectionPointPathDescription()
                        };
        }

        /// <summary>
        /// Splits on commas, dropping empty pieces, then splits each piece on '|' into Name and
        /// ObjectType, keeping the order top to bottom: "QuickConnect|container" gives Name
        /// "QuickConnect" and ObjectType "container". A piece without '|' throws
        /// IndexOutOfRangeException at pair[1], and parts after a second '|' are ignored.
        /// </summary>
        private static IList<PathDescriptionEntry> GetConnectionPointPathDescription()
        {
            var val = new List<PathDescriptionEntry>();
            
            var elements = ConnectionPointPathDescriptionString.Split(new[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var element in elements)
            {
                var pair = element.Split(new[] { '|' });
                var pde = new PathDescriptionEntry()
                              {
                                  Name = pair[0],
                                  ObjectType = pair[1]
                              };
                val.Add(pde);
            }

            return val;
        }
    }

    class FileConfigProvider : IConnectorConfigProvider
    {
        public ArsConnectorConfig GetConnectorConfig()
        {
            ArsConnectorConfig config = new DefaultConfigProvider().GetConnectorConfig();
            // A missing file makes XmlReader.Create throw, so this provider fails instead of
            // falling back to the defaults.
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ConnectorConfig.xml");
            using (XmlReader reader = XmlReader.Create(path))
            {
                if (reader.ReadToFollowing("SelfConfig"))
                {
                    // Looks for ContainerClasses anywhere after SelfConfig, not only among its
                    // children; if either element is absent the default classes stay.
                    if (reader.ReadToFollowing("ContainerClasses"))
                    {
                        string result = reader.ReadString();
                        // Split keeps empty entries, so "a;b;" gives three names, the last one
                        // empty.
                        config.containerClasses = result.Split(';');
                    }
                }
            }

            return config;
        }
    }
}
