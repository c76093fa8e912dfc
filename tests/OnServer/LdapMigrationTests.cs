using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.Migration.DBManagers;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.LdapConnectors;
using Torritix.QuickConnect.Tests.Migration;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// A 5.0, 5.1 or 5.3 installation holding an LDAP connection, migrated into the running server as the wizard (035)
    /// runs MigrationManager, each through its own readers (5.0/5.1: the 5.2 configuration managers, the 5.0 history
    /// tables and 5.1's password history; 5.3: the current managers as they are, its rules' scripts switched on; 5.0's
    /// mapping data, its objects in the 5.0 connector space); the migrated connection then runs on the server's LDAP
    /// connector against slapd.
    /// </summary>
    [Collection(RunningServer.Name)]
    public class LdapMigrationTests
    {
        private readonly RunningServer server;

        public LdapMigrationTests(RunningServer server) { this.server = server; }

        [Theory]
        [InlineData(MigrationSources.QC50)]
        [InlineData(MigrationSources.QC51)]
        [InlineData(MigrationSources.QC53)]
        public void AnOlderInstallationIsImportedAndItsLdapConnectionRuns(MigrationSources source)
        {
            string tag = server.Tag + "m" + (int)source;
            DbConfig oldConfig = RunningServer.Db(tag + "oldconfig"), oldExecution = RunningServer.Db(tag + "oldexec");
            Guid connectionId = Guid.Empty, workflowId = Guid.Empty;
            (LinkedConnectionsPair Pair, Guid TypesId, Dictionary<Guid, string> Uuids) mapping = default;
            RunningServer.OnOwnThread(() =>
            {
                if (source == MigrationSources.QC53)
                    (connectionId, workflowId) = Installation53(oldConfig, oldExecution);
                else
                {
                    // the 5.x parameters of the generic LDAP connector
                    var (connection, workflow, _) = Old52.Configuration(oldConfig, false, "server", "127.0.0.1", "port", "389",
                        "user", "cn=admin,dc=example,dc=local", "password", "secret", "use-service-account", "false");
                    var person = new Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry { Name = "jdoe", ObjectType = "inetOrgPerson" };
                    person.Attributes.Add("uid", "jdoe");
                    Old52.History(oldExecution, workflow, source == MigrationSources.QC51 ? person.GetXmlRepresentation() :
                        "<systemEntry ObjectType='inetOrgPerson' Name='jdoe'><qcAttributeCollection><qcAttribute name='uid' type='UnicodeString'><value>jdoe</value></qcAttribute></qcAttributeCollection></systemEntry>");
                    (connectionId, workflowId) = (connection.Id, workflow.Id);
                    if (source == MigrationSources.QC50) mapping = Mapping50(oldConfig, oldExecution, connection);
                }
            });
            try
            {
                var messages = Migrate(source, oldConfig, oldExecution, tag);

                Assert.Equal("Import started", messages.First());
                Assert.Equal("Import completed successfully", messages.Last());
                var connection = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connectionId); });
                Assert.Equal("Nightly", RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetWorkflowById(workflowId).Name; }));
                Assert.Equal("BindWithCredentials", connection.ConnectionParameters["bind-type"].Value);
                var domain = RunningServer.Call(() =>
                {
                    using (var proxy = server.Clients.CreateConnectorProxyClient())
                    {
                        proxy.Client.Connect(connection);
                        return proxy.Client.LookupContainerByPath("dc=example,dc=local");
                    }
                });
                Assert.Equal("dc=example,dc=local", domain.Id);
                var service = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceConfigurationClient()) return client.Client.GetServiceInstanceInfo().ServiceId; });
                RunningServer.OnOwnThread(() =>
                {
                    var execution = DbConnectionProviderFactory.CreateDbConnectionProvider(server.ExecutionDb);
                    var history = new SyncHistory.SyncHistoryDbManager(execution, new EmptyExecutionStorageManager());
                    Assert.Contains(history.GetFinishedWorkflowRuns(), r => r.WorkflowId == workflowId);
                    var rule = new PasswordStorageManager(DbConnectionProviderFactory.CreateDbConnectionProvider(server.ConfigurationDb), execution)
                        .GetConfigurationEntries().Single(r => r.SourceConnectionId == connectionId);
                    // 5.3 rules run their transformation script when it has text; older ones had it as a script of their own
                    Assert.True(rule.RunPasswordTransformationExtension);
                    if (source != MigrationSources.QC53)
                    {
                        // the password history, its objects read in the XML of their version
                        var operation = history.GetNotWorkflowRunOperationResults().Select(o => o.Operation).Single(o => o.SourceConnectionId == connectionId);
                        Assert.Equal("jdoe", operation.SourceObject.Attributes.GetStringValue("uid"));
                        // and the operations of the run's step
                        var run = history.GetFinishedWorkflowRuns().Single(r => r.WorkflowId == workflowId);
                        operation = history.GetOperationResults(run.RunId, history.GetWorkflowStepRuns(run.RunId).Single().StepRunId).Single().Operation;
                        Assert.Equal("jdoe", operation.SourceObject.Attributes.GetStringValue("uid"));
                    }
                    if (mapping.Pair != null)
                    {
                        // each side now named by the anchor that its connection's unique id (entryUUID) gives the old object
                        Assert.True(new MappingStorageManager(execution).TryGetMappingStorage(mapping.Pair.Id, out var storage));
                        var migrated = storage.GetSubStorage(mapping.TypesId).GetAllMappingData().Single();
                        foreach (var side in mapping.Uuids)
                        {
                            var entry = new Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry();
                            entry.Attributes.Add("entryUUID", side.Value);
                            Assert.Equal(Torritix.QuickConnect.UnifiedConnectorModel.AnchorBuilder.CreateAnchor(entry, new Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection { "entryUUID" }), migrated.Anchor[side.Key]);
                        }
                        var mappingRun = history.GetFinishedMappingRuns().Single(r => r.LinkedConnectionsPairId == mapping.Pair.Id);
                        Assert.Equal("LDAP 2", history.GetMappingRunConfiguration(mappingRun.RunId).Connection(mapping.Pair.Connection2Id).Name);
                        // the schedule of a service that the new installation doesn't know runs on the server
                        Assert.Equal(service, new MappingScheduleConfigManager(DbConnectionProviderFactory.CreateDbConnectionProvider(server.ConfigurationDb))
                            .GetMappingSchedule(mapping.Pair.Id, mapping.TypesId).Settings.ServiceIdToRun);
                    }
                });
            }
            finally
            {
                RunningServer.OnOwnThread(() => Old52.Drop(oldConfig, oldExecution));
            }
        }

        /// <summary>A 5.3 installation: the current layout, its LDAP connection in the current parameters, a finished run, a rule whose script is off.</summary>
        static (Guid, Guid) Installation53(DbConfig config, DbConfig execution)
        {
            Old52.NewDb(config);
            Old52.NewDb(execution);
            ConfigManagers.DbConfigurationManager.CreateDbContent(config, execution, Guid.NewGuid(),
                new ServiceInstanceInfo { ServiceId = Guid.NewGuid(), ComputerName = "old", ServiceVersion = "5.3" }, "key", "hash");
            IQcDbConnectionProvider old = DbConnectionProviderFactory.CreateDbConnectionProvider(config), oldExecution = DbConnectionProviderFactory.CreateDbConnectionProvider(execution);

            var connection = new Connection(Guid.NewGuid()) { Name = "LDAP", ConnectorId = "GenericLDAPConnector" };
            foreach (var p in LdapConnectorTests.Parameters())
                connection.ConnectionParameters.Add(new ConnectionParameter(p.Name, p.Value, false));
            connection.UniqueIdAttributes.Add("entryUUID");
            new ConnectionConfigManager(old).SaveConnection(connection);

            var workflow = new Workflow { Name = "Nightly" };
            new WorkflowConfigManager(old, new WorkflowScheduleConfigManager(old)).SaveWorkflow(workflow);
            var run = new WorkflowSyncHistoryRun { WorkflowId = workflow.Id, ServiceId = Guid.NewGuid(), StartTime = new DateTime(2014, 2, 1), EndTime = new DateTime(2014, 2, 1, 1, 0, 0) };
            new SyncHistory.SyncHistoryDbManager(oldExecution, new EmptyExecutionStorageManager()).CreateWorkflowRun(run, workflow);

            var rule = new PasswordSynchronizationRule { SourceConnectionId = connection.Id, TargetConnectionId = Guid.NewGuid(), SourceObjectType = "user", TargetObjectType = "user",
                PasswordTransformationExtension = MigrationUtils.CreatePowerShellExtensionCommand("$password"), RunPasswordTransformationExtension = false };
            new PasswordStorageManager(old, oldExecution).SaveConfigurationEntry(rule);
            return (connection.Id, workflow.Id);
        }

        /// <summary>
        /// 5.0 mapping data (MappingConverter50): the LDAP connection paired with a second one, the mapped person of each
        /// side in the 5.0 connector space (031's layout) under its old id, which the 5.0 identifier (entryUUID) gives;
        /// a mapping schedule on an unknown service; and a finished 5.0 mapping run, its configuration in the 5.0 XML
        /// (MappingRunConfigurationImpl50).
        /// </summary>
        static (LinkedConnectionsPair, Guid, Dictionary<Guid, string>) Mapping50(DbConfig config, DbConfig execution, Connection52 ldap)
        {
            Guid ldapId = ldap.Id;
            var old = DbConnectionProviderFactory.CreateDbConnectionProvider(config);
            var other = new Connection52(Guid.NewGuid()) { Name = "LDAP 2", ConnectorId = "GenericLDAPConnector" };
            other.ConnectionParameters.Add("server", "ldap.example.org");
            other.UniqueIdAttributes.Add("entryUUID");
            new ConnectionConfigManager52(old).SaveConnection(other);
            var pair = new LinkedConnectionsPair(ldapId, other.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(ldapId, other.Id, "inetOrgPerson", "inetOrgPerson", out _);
            new LinkedConnectionsPairConfigManager(old, new MappingScheduleConfigManager(old)).SaveLinkedConnectionsPair(pair);
            new MappingScheduleConfigManager(old).SaveMappingSchedule(new MappingScheduleConfiguration(pair.Id, types.Id,
                new ScheduleSettings { IsActive = false, ServiceIdToRun = Guid.NewGuid(), Timetable = new DailyTimetable() }));

            // the old execution database: 019's mapping storages registry, the mapping run; 031's (5.0) connector spaces
            using (var conn = DbConnectionProviderFactory.CreateDbConnectionProvider(execution).CreateDbConnection())
            {
                conn.CreateTable((StorageTable)Activator.CreateInstance(typeof(MappingStorageManager).Assembly.GetType("Torritix.QuickConnect.MappingStorage.MappingStoragesTable")));
                var run = new TableRecord(new MappingRunsTable50().Columns);
                foreach (var (column, value) in new (TableColumn, object)[] {
                    (MappingRunsTable50.ServiceIdColumn, Guid.NewGuid()), (MappingRunsTable50.LinkedConnectionsPairIdColumn, pair.Id), (MappingRunsTable50.LinkedObjectTypesPairIdColumn, types.Id),
                    (MappingRunsTable50.Connection1IdColumn, ldapId), (MappingRunsTable50.Connection2IdColumn, other.Id), (MappingRunsTable50.Connection1NameColumn, ldap.Name),
                    (MappingRunsTable50.Connection2NameColumn, other.Name), (MappingRunsTable50.ObjectType1Column, "inetOrgPerson"), (MappingRunsTable50.ObjectType2Column, "inetOrgPerson"),
                    (MappingRunsTable50.StartTimeColumn, new DateTime(2011, 1, 1)), (MappingRunsTable50.EndTimeColumn, new DateTime(2011, 1, 1, 0, 5, 0)),
                    (MappingRunsTable50.RunConfigurationColumn, "<mappingRunConfig><typesPair>" + types.XmlRepresentation + "</typesPair><connection1>" + ldap.XmlRepresentation +
                        "</connection1><connection2>" + other.XmlRepresentation + "</connection2></mappingRunConfig>") })
                    run.SetColumnValue(column, value);
                conn.InsertTableRecordReturnScopeIdentity<long>(new MappingRunsTable50().TableName, run);
            }
            var provider50 = DbConnectionProviderFactory50.CreateDbConnectionProvider(execution);
            var jalneBex = typeof(global::JalneBex.ConnectorSpace.ConnectorSpaceManager).Assembly;
            using (var conn = provider50.CreateDbConnection())
            {
                var spacesTable = (global::JalneBex.QcProjects.Tables.StorageTable)Activator.CreateInstance(jalneBex.GetType("JalneBex.ConnectorSpace.ConnectorSpacesTable"));
                conn.CreateTable(spacesTable);
                conn.CreateTable((global::JalneBex.QcProjects.Tables.StorageTable)Activator.CreateInstance(jalneBex.GetType("JalneBex.ConnectorSpace.ConnectorSubSpacesTable"), spacesTable));
            }
            var spaces = new global::JalneBex.ConnectorSpace.ConnectorSpaceManager(provider50);
            var mapping = new MappingData { MappingType = QcMappingType.ManualMapping };
            var uuids = new Dictionary<Guid, string>();
            foreach (var id in new[] { ldapId, other.Id })
            {
                var person = new global::JalneBex.ConnectorModel.SystemEntry { Name = "jdoe", ObjectType = "inetOrgPerson" };
                person.ObjectId.Add("entryUUID", uuids[id] = Guid.NewGuid().ToString());
                person.Attributes.Add("uid", "jdoe");
                spaces.GetConnectorSpace(id, true).AddObject(person);
                mapping.Anchor[id] = person.ObjectId.AsAnchor();
            }
            new MappingStorageManager(DbConnectionProviderFactory.CreateDbConnectionProvider(execution)).GetMappingStorage(pair, true).GetSubStorage(types.Id).SaveMappingData(mapping);
            return (pair, types.Id, uuids);
        }

        /// <summary>The wizard's run (MigrationProcessStarter) in a domain of its own that holds the wizard's client endpoints.</summary>
        private string[] Migrate(MigrationSources source, DbConfig oldConfig, DbConfig oldExecution, string tag)
        {
            var hostConfiguration = XDocument.Load(server.ServerExe + ".config").Descendants("endpoint").Select(e => (string)e.Attribute("address")).Single(a => a.EndsWith("/QcServiceHostConfiguration"));
            string clientConfig = Path.Combine(server.Work, tag + ".config");
            const string endpoint = "<endpoint name='{0}' address='{1}' binding='netTcpBinding' contract='Torritix.QuickConnect.ServiceModel.Internal.{2}' />";
            File.WriteAllText(clientConfig, "<configuration><system.serviceModel><client>" +
                string.Format(endpoint, "NetNamedPipeBinding_QcService.IQcServiceHostConfiguration", hostConfiguration, "IQcServiceHostConfiguration") +
                string.Format(endpoint, "OneWayBinding_QcService.IQcService", "net.tcp://localhost/Torritix.QuickConnect.Server/QcService", "IQcService") +
                string.Format(endpoint, "OneWayBinding_QcService.IQcServiceConfiguration", "net.tcp://localhost/Torritix.QuickConnect.Server/QcServiceConfiguration", "IQcServiceConfiguration") +
                "</client></system.serviceModel></configuration>");
            var wizard = AppDomain.CreateDomain("wizard " + tag, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = clientConfig });
            try
            {
                // Mono's WCF finds a contract named in the configuration by scanning the loaded assemblies in load order, and
                // GetTypes of the connector model (026, loaded first otherwise) fails on its WPF types: 023 goes first
                wizard.Load("Torritix.QuickConnect.ServiceModel");
                wizard.SetData("source", source);
                wizard.SetData("old", new[] { oldConfig.Database, oldExecution.Database });
                wizard.DoCallBack(RunWizard);
                return (string[])wizard.GetData("messages");
            }
            finally
            {
                AppDomain.Unload(wizard);
            }
        }

        static void RunWizard()
        {
            var domain = AppDomain.CurrentDomain;
            var old = (string[])domain.GetData("old");
            var context = new MigrationContext { MigrationSource = (MigrationSources)domain.GetData("source"), MigrateSyncHistory = true, OldConfigurationDbConfig = RunningServer.Db(old[0]), OldExecutionDbConfig = RunningServer.Db(old[1]) };
            var messages = new List<string>();
            RunningServer.OnOwnThread(() =>
            {
                UIClientFactory.InitializeServicePort();
                using (var client = UIClientFactory.CreateQcServiceConfigurationClient())
                {
                    context.TargetServiceInfo = client.GetServiceInstanceInfo();
                    context.NewConfigurationDbConfig = client.GetCurrentConfigurationDb();
                    context.NewExecutionDbConfig = client.GetCurrentExecutionDb();
                }
            });
            RunningServer.OnOwnThread(() =>
            {
                var manager = new MigrationManager(context);
                manager.MigrationProgress += (s, e) => { if (e.Item is TextMigrationItem text) messages.Add(text.Message); };
                try
                {
                    manager.StartMigration();
                }
                catch (Exception)
                {
                    // the failure is the last message
                }
            });
            domain.SetData("messages", messages.ToArray());
        }
    }
}
