/*
 * Finds connectors installed as subfolders beside the running server assembly and loads them.
 * GetConnectorInfos reads the configuration XML of each immediate subfolder that has one and
 * points its ConnectorPath at that folder. GetConnector then loads the named DLL from that path,
 * creates the named type through its parameterless constructor and wraps it in a QcConnector.
 */
namespace Torritix.QuickConnect.Server
{
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
    using Torritix.QuickConnect.ServiceModelPublic;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.IO;

    internal class LocalConnectorsSource : IConnectorsSource
    {
        // configuration file of each connector - unit
        private const string ConnectorConfigFile = "ConnectorConfig.xml";

        public IEnumerable<QcConnectorInfo> GetConnectorInfos()
        {
            // This is an iterator body, so the folder scan runs on first enumeration rather than
            // at the call, and runs again for each fresh enumeration; only direct subfolders are
            // searched.
            string[] directories = Directory.GetDirectories(Path.GetDirectoryName(this.Location));
            
            // enumerate binary subdirectories and fetch the connectors
            foreach (string directory in directories)
            {
                string configurationFile = Path.Combine(directory, LocalConnectorsSource.ConnectorConfigFile);
                // Folders without ConnectorConfig.xml are skipped without any error.
                if (File.Exists(configurationFile))
                {
                    // there is configuration file - read the cofiguration info
                    QcConnectorInfo connectorInfo = XmlTools.CreateFromFile<QcConnectorInfo>(configurationFile);
                    // fix path
                    connectorInfo.ConnectorPath = directory;
                    // The ConnectorPath read from the XML has been replaced by the folder actually
                    // found, which GetConnector uses to locate the DLL.
                    yield return connectorInfo;
                }
            }
        }

        public IQcConnector GetConnector(QcConnectorInfo info)
        {
            // from the connector's own folder, where its dependencies are found beside it
            Assembly assembly = Assembly.LoadFrom(Path.Combine(info.ConnectorPath, info.ImplementationDll + ".dll"));
            // ImplementationDll is given without its extension, so a value of Foo loads Foo.dll
            // from ConnectorPath; ImplementationType must be a full type name inside that
            // assembly.
            Type t = assembly.GetType(info.ImplementationType);
            IConnect connectorImplementation = Activator.CreateInstance(t) as IConnect;
            return new QcConnector(connectorImplementation);
        }

        #region IConnectorsSource implementation

        public Guid id
        {
            get { throw new NotImplementedException(); }
        }

        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public string Description
        {
            get { throw new NotImplementedException(); }
        }

        public string Location
        {
            get
            {
                // Path of the assembly that holds this class; GetConnectorInfos scans that file's
                // folder, and setting Location has no effect.
                return Assembly.GetExecutingAssembly().Location;
            }
            set
            {
                // ignore - let is be as now
            }
        }

        #endregion
    }
}
