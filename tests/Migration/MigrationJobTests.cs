using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.Migration.DBManagers;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.DBConnection;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.Tests.OnServer;
using Xunit;

namespace Torritix.QuickConnect.Tests.Migration
{
    /// <summary>A 5.2 installation on the SQL Server stand-in, made with the migration's own 5.2 managers and 5.x tables.</summary>
    internal static class Old52
    {
        public static readonly string Server = Environment.GetEnvironmentVariable("QC_SQLSERVER") ?? "127.0.0.1,1433";

        public static DbConfig Db(string name) => new DbConfig { DataSource = Server, Database = name, UserId = "sa", ClearTextPassword = "x" };

        // Under Mono, a thread that opened a WCF host or channel keeps an ambient transaction (see tests/SqlServerStandIn).
        public static void OnOwnThread(Action work) => Task.Factory.StartNew(work, TaskCreationOptions.LongRunning).GetAwaiter().GetResult();

        public static IQcDbConnectionProvider NewDb(DbConfig db)
        {
            var manager = ConfigManagers.DbConfigurationManager;
            if (manager.IsDbExists(db)) manager.DropDb(db);
            manager.CreateDb(db);
            return DbConnectionProviderFactory.CreateDbConnectionProvider(db);
        }

        public static void Drop(params DbConfig[] dbs)
        {
            foreach (var db in dbs)
                if (ConfigManagers.DbConfigurationManager.IsDbExists(db)) ConfigManagers.DbConfigurationManager.DropDb(db);
        }

        /// <summary>A connection, a workflow with a post-sync script, its schedule on an unknown service and a password sync rule.</summary>
        public static (Connection52 Connection, Workflow52 Workflow, PasswordSynchronizationRule52 Rule) Configuration(DbConfig db, bool activeSchedule = true, params string[] ldapParameters)
        {
            var old = NewDb(db);
            ConfigManagers.DbConfigurationManager.CreateDbContent(db, db, Guid.NewGuid(),
                new ServiceInstanceInfo { ServiceId = Guid.NewGuid(), ComputerName = "old", ServiceVersion = "5.2" }, "key", "hash");

            var connection = new Connection52(Guid.NewGuid()) { Name = "LDAP", ConnectorId = "GenericLDAPConnector" };
            if (ldapParameters.Length == 0) ldapParameters = new[] { "server", "ldap.example.org" };
            for (int i = 0; i < ldapParameters.Length; i += 2) connection.ConnectionParameters.Add(ldapParameters[i], ldapParameters[i + 1]);
            connection.UniqueIdAttributes.Add("entryUUID");
            new ConnectionConfigManager52(old).SaveConnection(connection);

            var workflow = new Workflow52 { Name = "Nightly" };
            var step = new WorkflowStep52 { Name = "Provision", SourceConnectionId = connection.Id, PostExecuteScript = "Write-Host post", RunPostExecuteScript = true };
            step.StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings();
            workflow.Steps.Add(step);
            var schedules = new WorkflowScheduleConfigManager(old);
            new WorkflowConfigManager52(old, schedules).SaveWorkflow(workflow);
            schedules.SaveWorkflowSchedule(new WorkflowScheduleConfiguration(workflow.Id,
                new ScheduleSettings { IsActive = activeSchedule, ServiceIdToRun = Guid.NewGuid(), Timetable = new DailyTimetable() }));

            var rule = new PasswordSynchronizationRule52 { SourceConnectionId = connection.Id, TargetConnectionId = Guid.NewGuid(), SourceObjectType = "user", TargetObjectType = "user", ScriptText = "$password" };
            new PasswordStorageManager52(old, old).SaveConfigurationEntry(rule);
            return (connection, workflow, rule);
        }

        /// <summary>
        /// The 5.x history tables with a finished run of the workflow (one step) and an unfinished one; gives the finished run's id.
        /// Before 5.2 (a password operation's object given, in the XML of its version) the operations table has its 5.0
        /// layout and holds an operation of the step on that object, and the password history (ps_OperationHistory) holds
        /// that operation.
        /// </summary>
        public static long History(DbConfig db, Workflow52 workflow, string passwordObjectXml = null)
        {
            var runs = new WorkflowRunsTable50();
            var steps = new WorkflowStepRunsTable50(runs);
            var mappingRuns = new MappingRunsTable50();
            using (var conn = NewDb(db).CreateDbConnection())
            {
                foreach (var table in new StorageTable[] { runs, steps, mappingRuns, passwordObjectXml != null ? new OperationsTable50(steps) : (StorageTable)new OperationsTable52(steps), new ReferenceOperationsTable50(), new MappingOperationsTable50(steps, mappingRuns) })
                    conn.CreateTable(table);
                if (passwordObjectXml != null) PasswordOperation(conn, workflow.Steps.Single().SourceConnectionId, passwordObjectXml);
                Func<DateTime?, long> addRun = end =>
                {
                    var run = new TableRecord(runs.Columns);
                    run.SetColumnValue(WorkflowRunsTable50.ServiceIdColumn, Guid.NewGuid());
                    run.SetColumnValue(WorkflowRunsTable50.WorkflowIdColumn, workflow.Id);
                    run.SetColumnValue(WorkflowRunsTable50.WorkflowConfigColumn, workflow.XmlRepresentation);
                    run.SetColumnValue(WorkflowRunsTable50.StartTimeColumn, new DateTime(2012, 5, 1));
                    if (end.HasValue) run.SetColumnValue(WorkflowRunsTable50.EndTimeColumn, end.Value);
                    return conn.InsertTableRecordReturnScopeIdentity<long>(runs.TableName, run);
                };
                long finishedRunId = addRun(new DateTime(2012, 5, 1, 1, 0, 0));
                addRun(null);

                var stepRun = new TableRecord(steps.Columns);
                stepRun.SetColumnValue(WorkflowStepRunsTable50.WorkflowRunIdColumn, finishedRunId);
                stepRun.SetColumnValue(WorkflowStepRunsTable50.ServiceIdColumn, Guid.NewGuid());
                stepRun.SetColumnValue(WorkflowStepRunsTable50.WorkflowStepIdColumn, workflow.Steps.Single().Id);
                foreach (var id in new[] { WorkflowStepRunsTable50.LinkedConnectionsPairIdColumn, WorkflowStepRunsTable50.LinkedObjectTypesPairIdColumn,
                                           WorkflowStepRunsTable50.SourceConnectionIdColumn, WorkflowStepRunsTable50.TargetConnectionIdColumn })
                    stepRun.SetColumnValue(id, Guid.NewGuid());
                stepRun.SetColumnValue(WorkflowStepRunsTable50.SourceConnectionNameColumn, "LDAP");
                stepRun.SetColumnValue(WorkflowStepRunsTable50.TargetConnectionNameColumn, "AD");
                stepRun.SetColumnValue(WorkflowStepRunsTable50.SourceObjectTypeColumn, "user");
                stepRun.SetColumnValue(WorkflowStepRunsTable50.TargetObjectTypeColumn, "user");
                stepRun.SetColumnValue(WorkflowStepRunsTable50.StartTimeColumn, new DateTime(2012, 5, 1));
                stepRun.SetColumnValue(WorkflowStepRunsTable50.EndTimeColumn, new DateTime(2012, 5, 1, 0, 30, 0));
                long stepRunId = conn.InsertTableRecordReturnScopeIdentity<long>(steps.TableName, stepRun);
                if (passwordObjectXml != null)
                {
                    // an operation of the step, its object in the same XML
                    var operation = new TableRecord(new OperationsTable50(steps).Columns);
                    operation.SetColumnValue(OperationsTable50.WorkflowStepRunIdColumn, stepRunId);
                    operation.SetColumnValue(OperationsTable50.SourceObjectColumn, passwordObjectXml);
                    operation.SetColumnValue(OperationsTable50.OperationTypeColumn, (byte)OperationType.Updating);
                    operation.SetColumnValue(OperationsTable50.TimeColumn, new DateTime(2012, 5, 1, 0, 10, 0));
                    conn.InsertTableRecord(new OperationsTable50(steps).TableName, operation);
                }
                return finishedRunId;
            }
        }

        /// <summary>
        /// A failed password operation of the 5.0/5.1 password history (ps_OperationHistory, one layout). Written by a plain
        /// insert without its ntext column, whose parameter the SQL Server stand-in does not read (see claims).
        /// </summary>
        static void PasswordOperation(IQcDbConnection conn, Guid sourceConnectionId, string objectXml)
        {
            var table = new PasswordOperationHistoryTable51();
            conn.CreateTable(table);
            var values = new (TableColumn, object)[] {
                (PasswordOperationHistoryTable51.InputIdColumn, 1L), (PasswordOperationHistoryTable51.OriginalUtcTimeColumn, new DateTime(2011, 3, 1)),
                (PasswordOperationHistoryTable51.ApplyTimeColumn, new DateTime(2011, 3, 1)), (PasswordOperationHistoryTable51.SourceConnectionIdColumn, sourceConnectionId),
                (PasswordOperationHistoryTable51.SourceObjectTypeColumn, "user"), (PasswordOperationHistoryTable51.SourceObjectIdColumn, Guid.NewGuid()),
                (PasswordOperationHistoryTable51.SourceObjectColumn, objectXml), (PasswordOperationHistoryTable51.TargetConnectionIdColumn, Guid.NewGuid()),
                (PasswordOperationHistoryTable51.TargetObjectTypeColumn, "user"), (PasswordOperationHistoryTable51.TargetObjectIdColumn, Guid.NewGuid()),
                (PasswordOperationHistoryTable51.TargetObjectColumn, objectXml), (PasswordOperationHistoryTable51.IsFailedColumn, true),
                (PasswordOperationHistoryTable51.ServiceIdColumn, Guid.NewGuid()) };
            conn.ExecuteNonQuery("insert into [" + table.TableName + "] (" + string.Join(", ", values.Select(v => "[" + v.Item1.Name + "]")) + ") values (" +
                string.Join(", ", values.Select(v => "@" + v.Item1.Name)) + ")", values.Select(v => new KeyValuePair<string, object>("@" + v.Item1.Name, v.Item2)).ToArray());
        }
    }

    /// <summary>
    /// The migration's 5.2 readers and rebuild rules on a 5.2 installation, as MigrationManager runs them before it
    /// hands each item to the server (the part of the job that runs without it).
    /// </summary>
    public class Migration52DatabaseTests
    {
        [Fact]
        public void A52ConfigurationIsReadAndRebuiltForTheCurrentServer()
        {
            Old52.OnOwnThread(() =>
            {
                var db = Old52.Db("qc_mig52_configuration");
                try
                {
                    var (connection, workflow, rule) = Old52.Configuration(db);
                    var old = DbConnectionProviderFactory.CreateDbConnectionProvider(db);

                    Connection rebuiltConnection = MigrationUtils.FixConnection50(new ConnectionConfigManager52(old).EnumerateConnections().Single(), true);
                    Assert.Equal(connection.Id, rebuiltConnection.Id);
                    Assert.Equal("entryUUID", rebuiltConnection.UniqueIdAttributes.Single());

                    var schedules = new WorkflowScheduleConfigManager(old);
                    Workflow rebuiltWorkflow = MigrationUtils.FixWorkflow52(new WorkflowConfigManager52(old, schedules).EnumerateWorkflows().Single());
                    Assert.Equal("Nightly", rebuiltWorkflow.Name);
                    var handler = rebuiltWorkflow.Steps.Single().ExtensionHandlers.Single();
                    Assert.Equal(HandlingMethodsSeq.Post, handler.HandlingMethodSeq);
                    Assert.True(handler.IsEnabled);
                    Assert.Equal("Write-Host post", handler.ExtensionCommand.Parameters["ScriptText"].Value);
                    Assert.Equal(workflow.Id, schedules.GetAllWorkflowSchedules().Single().WorkflowId);

                    PasswordSynchronizationRule rebuiltRule = MigrationUtils.FixPasswordSyncRule52(new PasswordStorageManager52(old, old).GetConfigurationEntries().Single());
                    Assert.Equal(rule.Id, rebuiltRule.Id);
                    Assert.Equal(connection.Id, rebuiltRule.SourceConnectionId);
                    Assert.True(rebuiltRule.RunPasswordTransformationExtension);
                    Assert.Equal("$password", rebuiltRule.PasswordTransformationExtension.Parameters["ScriptText"].Value);
                }
                finally
                {
                    Old52.Drop(db);
                }
            });
        }
    }

    /// <summary>
    /// The migration as the wizard starts it (MigrationProcessStarter): without a reachable service the fatal error
    /// is reported after the start message and rethrown, and no completion message follows.
    /// </summary>
    public class MigrationManagerTests
    {
        [Fact]
        public void AFailedStartIsReportedAndRethrown()
        {
            var db = new DbConfig { DataSource = "127.0.0.1,1", Database = "none", UserId = "sa", ClearTextPassword = "x" };
            var manager = new MigrationManager(new MigrationContext
            {
                MigrationSource = MigrationSources.QC52,
                TargetServiceInfo = new ServiceInstanceInfo { ServiceId = Guid.NewGuid() },
                OldConfigurationDbConfig = db, OldExecutionDbConfig = db, NewConfigurationDbConfig = db, NewExecutionDbConfig = db,
            });
            var messages = new List<string>();
            manager.MigrationProgress += (s, e) => messages.Add(((TextMigrationItem)e.Item).Message);

            Assert.ThrowsAny<Exception>(() => manager.StartMigration());

            Assert.Equal(2, messages.Count);
            Assert.Equal("Import started", messages[0]);
            Assert.StartsWith("Import failed. Details: ", messages[1]);
            Assert.False(manager.IsStopped);
        }
    }

    /// <summary>
    /// The whole job as the wizard runs it (part 035: MigrationProcessStarter on its own thread, the context filled from
    /// the running server's configuration client): the console server (028) is started as README starts it, behind the
    /// net.tcp port-sharing stand-in and with a registry of its own, the wizard's client endpoints are given to an
    /// application domain of its own, and a 5.2 installation is imported into the server's new databases.
    /// </summary>
    public class MigrationIntoTheRunningServerTests
    {
        [Fact]
        public void A52InstallationIsImportedIntoTheRunningServer()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (root != null && !Directory.Exists(Path.Combine(root.FullName, "028_TorritixQuickConnect"))) root = root.Parent;
            // a test build outside the repository names it in QC_ROOT
            root = root ?? new DirectoryInfo(Environment.GetEnvironmentVariable("QC_ROOT"));
            var exe = Path.Combine(root.FullName, "028_TorritixQuickConnect", "bin", "Debug", "Torritix.QuickConnect.ServerHosts.Console.exe");
            var sharing = Path.Combine(root.FullName, "stubs", "NetTcpPortSharing", "bin", "Debug", "NetTcpPortSharing.exe");
            var serverConfig = XDocument.Load(exe + ".config");
            var hostConfigurationAddress = serverConfig.Descendants("endpoint").Select(e => (string)e.Attribute("address")).Single(a => a.EndsWith("/QcServiceHostConfiguration"));

            string tag = "qcmig" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var oldConfig = Old52.Db(tag + "oldconfig");
            var oldExecution = Old52.Db(tag + "oldexec");
            Connection52 connection = null;
            Workflow52 workflow = null;
            Old52.OnOwnThread(() =>
            {
                (connection, workflow, _) = Old52.Configuration(oldConfig);
                Old52.History(oldExecution, workflow);
            });

            var work = Path.Combine(Path.GetTempPath(), tag);
            Directory.CreateDirectory(work);
            string clientConfig = Path.Combine(work, "wizard.config");
            const string endpoint = "<endpoint name='{0}' address='{1}' binding='netTcpBinding' contract='Torritix.QuickConnect.ServiceModel.Internal.{2}' />";
            File.WriteAllText(clientConfig, "<configuration><system.serviceModel><client>" +
                string.Format(endpoint, "NetNamedPipeBinding_QcService.IQcServiceHostConfiguration", hostConfigurationAddress, "IQcServiceHostConfiguration") +
                string.Format(endpoint, "OneWayBinding_QcService.IQcService", "net.tcp://localhost/Torritix.QuickConnect.Server/QcService", "IQcService") +
                string.Format(endpoint, "OneWayBinding_QcService.IQcServiceConfiguration", "net.tcp://localhost/Torritix.QuickConnect.Server/QcServiceConfiguration", "IQcServiceConfiguration") +
                "</client></system.serviceModel></configuration>");

            Process portSharing = null, server = null;
            AppDomain wizard = null;
            try
            {
                portSharing = RunningServer.Start(sharing, "\"" + exe + ".config\"", work);
                RunningServer.WaitFor(portSharing, "started");
                server = RunningServer.Start(exe, "", work);
                RunningServer.WaitFor(server, "server started");

                wizard = AppDomain.CreateDomain("wizard", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = clientConfig });
                // the contracts before the connector model: Mono's WCF scans loaded assemblies for them (see tests/OnServer/LdapMigrationTests)
                wizard.Load("Torritix.QuickConnect.ServiceModel");
                wizard.SetData("tag", tag);
                wizard.DoCallBack(RunWizard);
                var messages = (string[])wizard.GetData("messages");
                var target = (Guid)wizard.GetData("target");

                Assert.Equal(new[] { "Import started", "Imported connection: 'LDAP'", "Imported workflow: 'Nightly'", "Imported workflow schedules", "Imported password sync rules" }, messages.Take(5));
                Assert.Equal("Import completed successfully", messages.Last());
                Old52.OnOwnThread(() =>
                {
                    DBConnectionProvider.ResetConfigurationDb(Old52.Db(tag + "config"));
                    Assert.Equal("LDAP", ConfigManagers.ConnectionConfigManager.GetConnectionById(connection.Id).Name);
                    Assert.Equal("Write-Host post", ConfigManagers.WorkflowConfigManager.GetWorkflowById(workflow.Id).Steps.Single().ExtensionHandlers.Single().ExtensionCommand.Parameters["ScriptText"].Value);
                    // the schedule of a service that the new installation doesn't know runs on the target service
                    Assert.Equal(target, ConfigManagers.WorkflowScheduleConfigManager.GetWorkflowSchedule(workflow.Id).Settings.ServiceIdToRun);
                    var newExecution = DbConnectionProviderFactory.CreateDbConnectionProvider(Old52.Db(tag + "exec"));
                    var rule = new PasswordStorageManager(DbConnectionProviderFactory.CreateDbConnectionProvider(Old52.Db(tag + "config")), newExecution).GetConfigurationEntries().Single();
                    Assert.Equal(connection.Id, rule.SourceConnectionId);
                    Assert.True(rule.RunPasswordTransformationExtension);
                    // only the finished run of the old history is imported
                    var history = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(newExecution, new EmptyExecutionStorageManager());
                    Assert.Equal(workflow.Id, history.GetFinishedWorkflowRuns().Single().WorkflowId);
                });

                // a shared key that can't be read stops the next import before a connection is saved
                var second = AppDomain.CreateDomain("wizard2", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = clientConfig });
                second.Load("Torritix.QuickConnect.ServiceModel");
                second.SetData("tag", tag);
                second.SetData("key", "not a key");
                second.DoCallBack(RunWizard);
                Assert.Equal(new[] { "Import started", "Import failed. Details: ", "rethrown" }, ((string[])second.GetData("messages")).Select(m => m.StartsWith("Import failed. Details: ") ? "Import failed. Details: " : m));
                AppDomain.Unload(second);
            }
            finally
            {
                if (wizard != null) AppDomain.Unload(wizard);
                if (server != null && !server.HasExited)
                {
                    server.StandardInput.WriteLine();
                    if (!server.WaitForExit(30000)) server.Kill();
                }
                if (portSharing != null && !portSharing.HasExited) portSharing.Kill();
                Old52.OnOwnThread(() => Old52.Drop(oldConfig, oldExecution, Old52.Db(tag + "config"), Old52.Db(tag + "exec")));
                Directory.Delete(work, true);
            }
        }

        /// <summary>In the wizard's domain: the context as ApplicationManager fills it, then MigrationProcessStarter's run.</summary>
        static void RunWizard()
        {
            var domain = AppDomain.CurrentDomain;
            string tag = (string)domain.GetData("tag"), key = (string)domain.GetData("key");
            var messages = new List<string>();
            var context = new MigrationContext
            {
                MigrationSource = MigrationSources.QC52,
                MigrateSyncHistory = true,
                SharedKey = key,
                OldConfigurationDbConfig = Old52.Db(tag + "oldconfig"),
                OldExecutionDbConfig = Old52.Db(tag + "oldexec"),
            };
            Old52.OnOwnThread(() =>
            {
                UIClientFactory.InitializeServicePort();
                using (var client = UIClientFactory.CreateQcServiceConfigurationClient())
                {
                    // the current installation's databases, made by the server as the console makes them (by the first import)
                    if (key == null) client.CreateDbs(Old52.Db(tag + "config"), Old52.Db(tag + "exec"));
                    context.TargetServiceInfo = client.GetServiceInstanceInfo();
                    context.NewConfigurationDbConfig = client.GetCurrentConfigurationDb();
                    context.NewExecutionDbConfig = client.GetCurrentExecutionDb();
                }
            });
            Old52.OnOwnThread(() =>
            {
                var manager = new MigrationManager(context);
                manager.MigrationProgress += (s, e) => { if (e.Item is TextMigrationItem text) messages.Add(text.Message); };
                try
                {
                    manager.StartMigration();
                }
                catch (System.Xml.XmlException) when (key != null)
                {
                    messages.Add("rethrown");
                }
            });
            domain.SetData("messages", messages.ToArray());
            domain.SetData("target", context.TargetServiceInfo.ServiceId);
        }
    }
}
