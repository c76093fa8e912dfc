using System.Collections.Generic;
using Torritix.QuickConnect.Migration;
using Xunit;
using static Torritix.QuickConnect.Tests.Console.ProgramStart;

namespace Torritix.QuickConnect.Tests.MigrationWizard
{
    /// <summary>
    /// The wizard's start (App_Startup: LocalConfiguration.Initialize, then MigrationManager's run) as far as it runs
    /// here: the clients of 016's UIClientFactory on the wizard's configuration, and the resources its App.xaml gives.
    /// </summary>
    public class WizardStartTests
    {
        const string Project = "035_TorritixQuickConnectQuickConnect";

        [Fact]
        public void EveryClientOfTheWizardFindsItsServiceOnThisMachine()
        {
            var clients = Clients(Project + "/src/App.config", MakeClients);
            Assert.Equal(3, new HashSet<string>(clients).Count);
            Assert.Subset(Served("028_TorritixQuickConnect/src/ServerHosts/App.config"), new HashSet<string>(clients));
        }

        static void MakeClients()
        {
            Record(Of(UIClientFactory.CreateQcServiceHostConfigurationClient()), Of(UIClientFactory.CreateQcServiceConfigurationClient()), Of(UIClientFactory.CreateQcServiceClient()));
        }

        [Fact]
        public void WhatTheWizardLoadsIsBuiltUnderTheNameItAsksFor()
        {
            foreach (var (assembly, resource, _) in Loaded(Project, "src/App.xaml"))
                Assert.Contains(resource, BuiltResources(assembly));
        }

        [Fact]
        public void EveryKeyTheWizardLooksUpIsInItsDictionaries()
        {
            Assert.Empty(Missing(Project, "src/App.xaml", Project + "/src", "025_TorritixQuickConnectUIUICommon/src", "026_TorritixQuickConnectUnifiedConne/src/UI"));
        }
    }
}
