using System;
using System.IO;
using System.Runtime.CompilerServices;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.ExchangeLync
{
    [CollectionDefinition("PowerShell stand-in", DisableParallelization = true)]
    public class PowerShellStandInCollection { }

    static class ConnectorConfigs
    {
        /// <summary>
        /// The connector that a shipped ConnectorConfig.xml names, created the way the server's
        /// connector sources do (implementation type of the implementation assembly).
        /// </summary>
        public static IConnect Load(string configPath, [CallerFilePath] string here = null)
        {
            var root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));
            var info = XmlTools.CreateFromFile<QcConnectorInfo>(Path.Combine(root, configPath));
            var type = Type.GetType(info.ImplementationType + ", " + info.ImplementationDll, true);
            return (IConnect)Activator.CreateInstance(type);
        }
    }

    static class Requests
    {
        public static ProvisionRequest Create(string objectType, params QcAttribute[] attributes)
        {
            var request = new ProvisionRequest { ObjectType = objectType };
            foreach (var a in attributes) request.Attributes.Add(a);
            return request;
        }

        public static UpdateRequest Modify(params QcAttributeModification[] modifications)
        {
            var request = new UpdateRequest();
            foreach (var m in modifications) request.Attributes.Add(m);
            return request;
        }
    }
}
