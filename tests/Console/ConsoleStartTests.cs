using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;
using static Torritix.QuickConnect.Tests.Console.ProgramStart;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// The console's start (App_Startup: ApplicationManager.InitializeApplication, UIClientFactory, LocalConfiguration's
    /// clients, the main window) as far as it runs here: its configuration and the resources its App.xaml gives.
    /// </summary>
    public class ConsoleStartTests
    {
        const string Project = "034_TorritixQuickConnectUI";

        [Fact]
        public void EveryClientOfTheConsoleFindsItsServiceOnThisMachine()
        {
            var clients = Clients(Project + "/src/App.config", MakeClients);
            Assert.Equal(8, new HashSet<string>(clients).Count);
            Assert.Subset(Served("028_TorritixQuickConnect/src/ServerHosts/App.config", "030_TorritixQuickConnect/src/RemoteConnectorsHosts/App.config"), new HashSet<string>(clients));
        }

        static void MakeClients()
        {
            Record(Of(UIClientFactory.CreateQcServiceHostConfigurationClient()), Of(UIClientFactory.CreateQcServiceConfigurationClient()),
                Of(UIClientFactory.CreateQcServiceClient()), Of(UIClientFactory.CreateQcSyncHistoryClient()),
                Of(UIClientFactory.CreateQcConnectorsEnumeratorServiceClient()), Of(UIClientFactory.CreateQcServiceMonitorMonitorClient(new QcServiceMonitorCallback())),
                Of(UIClientFactory.CreateConnectorProxyClient()), Of(UIClientFactory.CreateRemoteConnectorProxyClient(new NoReferences())));
        }

        class NoReferences : IConnectorProxyReferenceAttributesCallback
        {
            public IList<SystemEntry> GetReferenceAttributeValuesToUpdate(System.Guid cookie, int pageSize) { return null; }
        }

        [Fact]
        public void WhatTheConsoleLoadsIsBuiltUnderTheNameItAsksFor()
        {
            foreach (var (assembly, resource, _) in Loaded(Project, "src/App.xaml"))
                Assert.Contains(resource, BuiltResources(assembly));
        }

        [Fact]
        public void EveryKeyTheConsoleLooksUpIsInItsDictionaries()
        {
            Assert.Empty(Missing(Project, "src/App.xaml", Project + "/src", "025_TorritixQuickConnectUIUICommon/src", "026_TorritixQuickConnectUnifiedConne/src/UI"));
        }
    }
}
