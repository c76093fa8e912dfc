/*
 * Discovers connectors by looking in each immediate subdirectory of the executing assembly's
 * folder for a ConnectorConfig.xml. Each file found is deserialized into a QcConnectorInfo, and
 * that folder is recorded as its ConnectorPath. Looking a connector up by id rescans the disk on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServerCommon
{
    public class ConnectorInfoProvider : IConnectorInfoProvider
    {
        public const string ConnectorConfigFile = "ConnectorConfig.xml";
        private Encryption sharedEncription;

        public ConnectorInfoProvider()
        {
            var currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += MyResolveEventHandler;

            sharedEncription = sharedEncription;
        }

        private Assembly MyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            return null;
        }

        public List<QcConnectorInfo> GetConnectorInfos()
        {
            var rv = new List<QcConnectorInfo>();
            var connectorDirs =
                Directory.GetDirectories(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // Subdirectories without the config file are skipped. Deeper folders are not searched.
            foreach (var productionDir in connectorDirs)
            {
                var cfgPath = Path.Combine(productionDir, ConnectorConfigFile);
                if (File.Exists(cfgPath))
                {
                    var info = XmlTools.CreateFromFile<QcConnectorInfo>(cfgPath);
                    info.ConnectorPath = productionDir;
                    rv.Add(info);
                }
            }

            return rv;
        }

        public QcConnectorInfo GetConnectorInfoById(string id)
        {
            var connectorsDict = new Dictionary<string,QcConnectorInfo>();

            foreach (var info in GetConnectorInfos())
            {
                // If two folders declare the same id, the one enumerated later replaces the
                // earlier one.
                connectorsDict[info.Id] = info;
            }

            QcConnectorInfo value;

            if (!connectorsDict.TryGetValue(id, out value))
            {
                // An unknown id raises an exception that names it, rather than returning null.
                throw new ApplicationException("Can't find connector '" + id + "'");
            }

            return value;
        }
    }
}
