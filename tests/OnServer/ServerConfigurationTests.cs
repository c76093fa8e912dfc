using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The server's configuration (tool mode, IQcServiceConfiguration, host configuration) and its password and data services, on the running server.</summary>
    [Collection(RunningServer.Name)]
    public class ServerConfigurationTests
    {
        private readonly RunningServer server;

        public ServerConfigurationTests(RunningServer server) { this.server = server; }

        private T Configuration<T>(Func<IQcServiceConfiguration, T> call) =>
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceConfigurationClient()) return call(client.Client); });

        /// <summary>The server's tool mode saves the databases' settings in the server's registry.</summary>
        private void ToolMode(string user, DbConfig configuration, DbConfig execution)
        {
            Func<DbConfig, string> setting = db => string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password=x", db.DataSource, db.Database, user);
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"/DBInfoQCConfiguration:{1}\" \"/DBInfoQCExecutionData:{2}\"", server.ServerExe, setting(configuration), setting(execution))) { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = server.Work;
            using (var tools = Process.Start(start))
                Assert.True(tools.WaitForExit(60000));
        }

        [Fact]
        public void ToolModeSavesTheDatabasesTheServerReadsAtItsNextStart()
        {
            ToolMode("tools", server.ConfigurationDb, server.ExecutionDb);

            server.Restart();
            Assert.Equal("tools", Configuration(c => c.GetCurrentConfigurationDb()).UserId);
            Assert.Equal(server.ExecutionDb.Database, Configuration(c => c.GetCurrentExecutionDb()).Database);
            Assert.Equal("tools", Configuration(c => c.GetCurrentExecutionDb()).UserId);
        }

        [Fact]
        public void AServerStartedOnDatabasesThatDoNotExistHasNoDatabaseUntilTheWizardMakesThem()
        {
            string key = Configuration(c => c.GetCurrentSharedKey());
            DbConfig configuration = RunningServer.Db(server.Tag + "newconfig"), execution = RunningServer.Db(server.Tag + "newexec");
            var unreachable = new DbConfig { DataSource = "127.0.0.1,1", Database = "none", UserId = "sa", ClearTextPassword = "x" };
            try
            {
                // databases that don't exist, then a database server that can't be reached: the hosts open, without a database
                foreach (var (missingConfiguration, missingExecution) in new[] { (RunningServer.Db(server.Tag + "noconfig"), RunningServer.Db(server.Tag + "noexec")), (unreachable, unreachable) })
                {
                    ToolMode("sa", missingConfiguration, missingExecution);
                    server.Restart();
                    Assert.Contains(Torritix.QuickConnect.ServerCommon.Properties.ErrorStrings.SharedKeyNotAvailableWithoutDb, ServerCalls.Fault(() => Configuration(c => c.GetCurrentSharedKey())).Message);
                }

                Configuration(c => { c.CreateDbsWithSharedKey(configuration, execution, key); return 0; });
                Assert.Equal(key, Configuration(c => c.GetCurrentSharedKey()));
            }
            finally
            {
                ToolMode("sa", server.ConfigurationDb, server.ExecutionDb);
                server.Restart();
                RunningServer.OnOwnThread(() =>
                {
                    foreach (var db in new[] { configuration, execution })
                        if (ConfigurationManagers.ConfigManagers.DbConfigurationManager.IsDbExists(db)) ConfigurationManagers.ConfigManagers.DbConfigurationManager.DropDb(db);
                });
            }
        }

        [Fact]
        public void AnotherServiceSharesTheDatabasesOnlyWithTheirSharedKey()
        {
            string key = Configuration(c => c.GetCurrentSharedKey());
            var fault = ServerCalls.Fault(() => Configuration(c => { c.ShareExistingDbs(server.ConfigurationDb, server.ExecutionDb, key.Replace("<key>", "<key>A")); return 0; }));
            Assert.NotEmpty(fault.Message);

            Configuration(c => { c.ShareExistingDbs(RunningServer.Db(server.ConfigurationDb.Database), RunningServer.Db(server.ExecutionDb.Database), key); return 0; });
            var instance = Configuration(c => c.GetServiceInstanceInfo());
            Assert.Contains(Configuration(c => c.EnumerateServiceInstances()), i => i.ServiceId == instance.ServiceId);
        }

        [Fact]
        public void DatabasesMadeWithASharedKeyAreTakenOnlyWithIt_ThenTheServersOwnAreTakenBack()
        {
            string key = Configuration(c => c.GetCurrentSharedKey());
            string newKey = AlgorithmFactory.CreateAes256Algorithm().GetXmlRepresentation();
            DbConfig configuration = RunningServer.Db(server.Tag + "h3config"), execution = RunningServer.Db(server.Tag + "h3exec");
            try
            {
                Configuration(c => { c.CreateDbsWithSharedKey(configuration, execution, newKey); return 0; });
                Assert.Equal(configuration.Database, Configuration(c => c.GetCurrentConfigurationDb()).Database);
                Assert.Equal(execution.Database, Configuration(c => c.GetCurrentExecutionDb()).Database);

                Assert.NotEmpty(ServerCalls.Fault(() => Configuration(c => { c.TakeExistingDbs(configuration, execution, key, false); return 0; })).Message);
                Configuration(c => { c.TakeExistingDbs(configuration, execution, newKey, false); return 0; });
            }
            finally
            {
                Configuration(c => { c.TakeExistingDbs(RunningServer.Db(server.ConfigurationDb.Database), RunningServer.Db(server.ExecutionDb.Database), key, false); return 0; });
                RunningServer.OnOwnThread(() =>
                {
                    foreach (var db in new[] { configuration, execution })
                        if (ConfigurationManagers.ConfigManagers.DbConfigurationManager.IsDbExists(db)) ConfigurationManagers.ConfigManagers.DbConfigurationManager.DropDb(db);
                });
            }
            Assert.Equal(server.ConfigurationDb.Database, Configuration(c => c.GetCurrentConfigurationDb()).Database);
            Assert.Equal(server.ExecutionDb.Database, Configuration(c => c.GetCurrentExecutionDb()).Database);
        }

        [Fact]
        public void APortChangeReopensTheHostsAndIsWrittenToTheHostsConfiguration()
        {
            Func<int?, ServiceHostOpeningStatus> change = port => ServerCalls.Channel<IQcServiceHostConfiguration, ServiceHostOpeningStatus>(ServerCalls.HostConfiguration, c => c.ChangeNetTcpBindingPort(port));
            try
            {
                Assert.Equal(ServiceHostOpeningResult.Success, change(8799).Result);
                Assert.Equal(8799, ServerCalls.Channel<IQcServiceHostConfiguration, int?>(ServerCalls.HostConfiguration, c => c.GetNetTcpBindingPort()));
                var written = XDocument.Load(server.ServerExe + ".config").Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "netTcpBindingPort");
                Assert.Equal("8799", (string)written.Attribute("value"));
            }
            finally
            {
                Assert.Equal(ServiceHostOpeningResult.Success, change(8733).Result);
            }
            Assert.Equal(server.ConfigurationDb.Database, Configuration(c => c.GetCurrentConfigurationDb()).Database);
        }

        [Fact]
        public void TheLoggingSettingsAreReadFromAndWrittenToTheHostsConfiguration()
        {
            var settings = Configuration(c => c.GetServiceConfigurationInfo());
            Assert.Equal("Info", settings.FileLogLevel);
            Assert.EndsWith("logs", settings.LogPath);
            int eventLogLevel = settings.EventLogLevel;
            try
            {
                settings.EventLogLevel = 3;
                Configuration(c => { c.SaveServiceConfigurationInfo(settings); return 0; });
                Assert.Equal(3, Configuration(c => c.GetServiceConfigurationInfo()).EventLogLevel);
            }
            finally
            {
                settings.EventLogLevel = eventLogLevel;
                Configuration(c => { c.SaveServiceConfigurationInfo(settings); return 0; });
            }
        }

        [Fact]
        public void TheHostConfigurationServiceReportsThePortAndTheHostsOpened()
        {
            Assert.Equal(8733, ServerCalls.Channel<IQcServiceHostConfiguration, int?>(ServerCalls.HostConfiguration, c => c.GetNetTcpBindingPort()));
            Assert.Equal(ServiceHostOpeningResult.Success, ServerCalls.Channel<IQcServiceHostConfiguration, ServiceHostOpeningStatus>(ServerCalls.HostConfiguration, c => c.GetServiceHostStatus()).Result);
        }

        [Fact]
        public void ThePasswordAndDataServicesFindNothingForAnUnknownUser()
        {
            var user = Guid.NewGuid();
            Assert.Empty(ServerCalls.Channel<IPasswordManager, List<ConnectionEntry>>("PasswordManagerService", c => c.GetAvailableConnectionsForUser(user).ToList()));
            var connections = ServerCalls.Channel<IQcDataProvider, List<ConnectionEntry>>("QcDataProvider", c => c.GetAllAvailableConnections().ToList());
            Assert.All(connections, e => Assert.Null(ServerCalls.Channel<IQcDataProvider, SystemEntry>("QcDataProvider", c => c.GetMappedObject(user, e))));
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcPasswordServiceClient()) client.Client.SyncPassword(DateTime.UtcNow, user.ToString(), "user", "pw", new List<Guid>()); });
        }
    }
}
