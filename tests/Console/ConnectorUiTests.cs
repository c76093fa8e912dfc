using System;
using System.IO;
using System.Reflection;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Connections tab: the console takes a connector's pages from the page manager that the
    /// connector's ConnectorConfig.xml names (UIConfiguration), loaded from the connector's folder
    /// the way LocalConfiguration.GetConnectorPageManager does; a wrong name silently leaves the
    /// connector with the default page.
    /// </summary>
    public class ConnectorUiTests
    {
        [Theory]
        [InlineData("003_TorritixQuickConnectConnectorsAd/ConnectorConfig.xml", "001_TorritixQuickConnect", "AdamConnector")]
        [InlineData("004_TorritixQuickConnectConnectorsAd/ConnectorConfig.xml", "002_TorritixQuickConnect", "AdConnector")]
        [InlineData("012_TorritixQuickConnectConnectors/src/ExchangeConnector/ConnectorConfig.xml", "013_TorritixQuickConnectConnectorsEx", "ExchangeConnector")]
        [InlineData("014_TorritixQuickConnect/src/Connectors/LyncConnector/ConnectorConfig.xml", "015_TorritixQuickConnect", "LyncConnector")]
        [InlineData("017_TorritixQuickConnectConnectorsRa/ConnectorConfig.xml", "032_Torritix", "RalveLia")]
        public void ConnectorConfigNamesAPageManagerInTheConnectorFolder(string config, string uiPart, string folder)
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (root != null && !Directory.Exists(Path.Combine(root.FullName, uiPart))) root = root.Parent;
            var repo = root?.FullName ?? Environment.GetEnvironmentVariable("QC_ROOT");

            // read as the server reads it, in the folder the UI project installs itself in
            var info = XmlTools.CreateFromFile<QcConnectorInfo>(Path.Combine(repo, config));
            info.ConnectorPath = Path.Combine(repo, uiPart, "bin", "Debug", folder);

            Assert.NotNull(info.UIConfiguration);
            var dll = Path.Combine(info.ConnectorPath, new AssemblyName(info.UIConfiguration.ImplementationDll).Name + ".dll");
            var type = Assembly.LoadFrom(dll).GetType(info.UIConfiguration.ImplementationType);
            // WPF does not run here, so the manager is checked, not created (Activator.CreateInstance)
            Assert.NotNull(type);
            Assert.True(type.IsSubclassOf(typeof(ConnectorUI)) && !type.IsAbstract);
            Assert.NotNull(type.GetConstructor(Type.EmptyTypes));
        }
    }
}
