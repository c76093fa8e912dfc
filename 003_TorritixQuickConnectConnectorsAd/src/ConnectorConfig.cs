/*
 * Loads the list of object classes treated as containers from ConnectorConfig.xml next to the
 * executing assembly. When the expected elements are not found, it falls back to a built-in list.
 * XmlReader.Create throws if the file itself is missing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    class ConnectorConfig
    {
        string[] containerClasses;

        /// <summary>
        /// Private, so instances come only from ReadFromFile.
        /// </summary>
        private ConnectorConfig()
        {

        }

        public IList<string> ContainerClasses
        {
            get { return containerClasses; }
        }

        public static ConnectorConfig ReadFromFile()
        {
            var cfg = new ConnectorConfig();

            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                    "ConnectorConfig.xml");

            using (var xmlReader = XmlReader.Create(path))
            {
                // ContainerClasses must appear after SelfConfig in document order. Its text is
                // split on ';', so "a;b;" yields "a", "b" and an empty entry, and empty text
                // yields one empty entry.
                if(xmlReader.ReadToFollowing("SelfConfig") && xmlReader.ReadToFollowing("ContainerClasses"))
                {
                    var read = xmlReader.ReadString();
                    cfg.containerClasses = read.Split(';');
                }
                else
                {
                    cfg.containerClasses = new[] 
                    {
                        "domainDNS",
                        "organizationalUnit",
                        "container",
                        "builtinDomain",
                        "infrastructureUpdate",
                        "msExchSystemObjectsContainer",
                        "organization"
                    };
                }
            }

            return cfg;
        }
    }
}
