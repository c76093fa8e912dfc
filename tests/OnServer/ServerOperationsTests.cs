using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.Tests.LdapConnectors;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>Service jobs on the running server that other tests leave out: finding connections and pairs, browsing a directory, a run's details in the sync history, mapping by hand, passwords.</summary>
    [Collection(RunningServer.Name)]
    public class ServerOperationsTests
    {
        private readonly RunningServer server;

        public ServerOperationsTests(RunningServer server) { this.server = server; }

        [Fact]
        public void AConnectionIsFoundByNameAndAMappingPairByIdWithNothingMappedYet()
        {
            var one = new Connection(Guid.NewGuid()) { Name = "s3h5 ops " + server.Tag, ConnectorId = "GenericLDAPConnector" };
            var two = new Connection(Guid.NewGuid()) { Name = "s3h5 ops2 " + server.Tag, ConnectorId = "GenericLDAPConnector" };
            var pair = new LinkedConnectionsPair(one.Id, two.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(one.Id, two.Id, "inetOrgPerson", "inetOrgPerson", out _);
            ServerCalls.Qc(server, c => { c.SaveConnection(one); c.SaveConnection(two); c.SaveLinkedConnectionsPair(pair); return 0; });
            try
            {
                Assert.Equal(one.Id, ServerCalls.Qc(server, c => c.GetConnectionsByNameFilter("s3h5 ops " + server.Tag)).Single().Id);
                Assert.Contains(ServerCalls.Qc(server, c => c.EnumerateLinkedConnectionsPairs()), p => p.Id == pair.Id);
                Assert.Equal(two.Id, ServerCalls.Qc(server, c => c.GetLinkedConnectionsPairById(pair.Id)).Connection2Id);
                var entry = new SystemEntry { Name = "jdoe", ObjectType = "inetOrgPerson", Path = "uid=jdoe,dc=example,dc=local" };
                Assert.Null(ServerCalls.Qc(server, c => c.GetMappedObject(pair.Id, types.Id, entry, one.Id)));
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(one.Id); c.DeleteConnection(two.Id); return 0; });
            }
        }

        /// <summary>The console's scope and object pickers: a connection not yet saved, its containers browsed page by page, a preview.</summary>
        [Fact]
        public void TheConsoleBrowsesTheContainersOfADirectoryThroughTheServer()
        {
            RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient())
                {
                    var p = proxy.Client;
                    p.Connect("GenericLDAPConnector", LdapConnectorTests.Parameters());
                    var root = p.LookupContainerByPath("dc=example,dc=local");
                    Assert.Equal(root.Path, p.LookupContainerById(root.Id).Path);

                    Assert.True(p.BrowseInit(root));
                    var page = p.BrowseNext(1000, out bool last);
                    Assert.True(last);
                    var people = page.Single(c => c.Path.StartsWith("ou=People,", StringComparison.OrdinalIgnoreCase));
                    var cookie = p.CreateChildrenChannel(root);
                    Assert.Contains(p.GetChildren(cookie, 1000), c => c.Path == people.Path);
                    p.DisposeChannel(cookie);
                    Assert.True(p.IsParent(root, people));
                    Assert.False(p.IsParent(people, root));

                    var persons = p.Preview("inetOrgPerson", new List<string> { "cn" }, 2);
                    Assert.InRange(persons.Count, 1, 2);
                    Assert.True(p.IsParent(root, persons[0]));
                    Assert.Equal(persons[0].Path, p.ReimportObject(persons[0], new List<string> { "cn" }).Path);
                    p.Disconnect();
                }
            });
        }

        private static Connection Directory(string name, string scope) => ServerRunsTests.Directory(name + " s3h5 " + Guid.NewGuid().ToString("N"), scope);

        private static void Ldap(string tool, string arguments, string input = "") => ServerRunsTests.Ldap(tool, arguments, input);

        /// <summary>A new ou with ou=src and ou=dst in it and organizationalRole entries ("Alpha,src"); its DN.</summary>
        private static string Containers(params string[] roles)
        {
            string ou = "ou=s3h5" + Guid.NewGuid().ToString("N").Substring(0, 8) + ",dc=example,dc=local";
            Ldap("ldapadd", "", string.Concat(new[] { ou, "ou=src," + ou, "ou=dst," + ou }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n"))
                + string.Concat(roles.Select(r => "dn: cn=" + r.Replace(",", ",ou=") + "," + ou + "\nobjectClass: organizationalRole\ncn: " + r.Split(',')[0] + "\n\n")));
            return ou;
        }

        /// <summary>Connections to ou=src and ou=dst, linked by a pair of their organizationalRole objects.</summary>
        private static (Connection source, Connection target, LinkedConnectionsPair pair, LinkedObjectTypesPair types) Linked(string ou)
        {
            Connection source = Directory("source", "ou=src," + ou), target = Directory("target", "ou=dst," + ou);
            var pair = new LinkedConnectionsPair(source.Id, target.Id);
            return (source, target, pair, pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(source.Id, target.Id, Role, Role, out _));
        }

        private const string Role = "organizationalRole";

        /// <summary>
        /// The console's and the public API's readers of a finished run: its steps, their counters and the operations behind a
        /// counter, and the configuration the run had; then a quick run of the same workflow.
        /// </summary>
        [Fact]
        public void TheSyncHistoryShowsTheStepsCountersOperationsAndConfigurationOfARun()
        {
            string ou = Containers("Alpha,src"), src = "ou=src," + ou, dst = "ou=dst," + ou;
            try
            {
                var (source, target, pair, types) = Linked(ou);
                var step = new WorkflowStep
                {
                    Name = "provision", SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = Role, TargetObjectType = Role,
                    LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings(),
                };
                var settings = step.StepSyncSettings.AsProvisionSyncSettings;
                settings.ProvisionFromContainers.Add(new ContainerNode(src));
                settings.TargetContainer = new ContainerRule(new ContainerNode(dst));
                var name = ValueGenerationRuleFactory.CreateAttributeValueRule();
                name.AsAttributeValueRule.SourceAttributeName = "cn";
                settings.NameGenerationRules.Add(name);
                var workflow = new Workflow { Name = "s3h5 history " + Guid.NewGuid().ToString("N") };
                workflow.Steps.Add(step);
                ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(workflow); return 0; });

                long run = ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, null, true))).RunId;
                var history = server.Clients.GetQCSyncHistoryManager();
                var stepRun = RunningServer.Call(() => history.GetWorkflowStepRunSummaries(run).Single());
                RunningServer.Call(() =>
                {
                    // the console's details of a step run: its counters' objects and operations, and an object's own details
                    var details = history.GetWorkflowStepRunDetails(stepRun);
                    var alpha = details.GetSourceProcessedObjects().Single();
                    Assert.Equal("cn=Alpha," + src, alpha.Path, StringComparer.OrdinalIgnoreCase);
                    Assert.Equal(alpha.Path, details.GetSuccessOperations().Single().Operation.SourceObject.Path);
                    Assert.Single(details.GetOperationsToExecute());
                    Assert.Empty(details.GetDuplicatesInSrc(alpha, null));
                    Assert.Empty(details.GetRelatedObjects(source.Id, alpha));
                    Assert.Empty(details.GetAvailableSrcReferenceAttributes(alpha));
                    // the operations of a connection across runs
                    Assert.Equal(alpha.Path, history.GetOperationResults(new QcOperationResultsFilter { TargetConnectionId = target.Id }).Single().Operation.SourceObject.Path);
                });
                ServerCalls.Channel<IQcSyncHistory, int>("QcSyncHistory", c =>
                {
                    Assert.Equal(step.Id, c.GetWorkflowRunConfiguration(run).Steps.Single().Id);
                    Assert.Equal(target.Id, c.GetWorkflowStepRunConfiguration(run, stepRun.StepRunId).TargetConnection.Id);
                    // the console's query of the history: the operations on a source connection's objects of a type, by date
                    var query = c.CreateOperationResultsChannel(new OperationResultsQueryFilter
                    { ConnectionId = source.Id, QueryBySourceSide = true, ObjectType = Role, FromDate = DateTime.Now.AddHours(-1), ToDate = DateTime.Now.AddHours(1), Filter = new OperationPropertyFilter[0] });
                    Assert.Single(c.GetOperationResults(query, 100));
                    Assert.True(c.DisposeChannel(query));
                    return 0;
                });

                ServerCalls.Channel<IQCSyncHistoryReaderContract, int>("QCSyncHistoryReader", c =>
                {
                    Assert.Equal(step.Id, Page(c, c.CreateSyncHistoryWorkflowStepsRunsChannel(run), c.GetWorkflowSyncHistoryStepRunsPage).Single().StepConfig.Id);
                    Assert.Single(Page(c, c.CreateSyncHistoryWorkflowsStepsRunsChannel(workflow.Name, new FilterForRuns(5)), c.GetWorkflowSyncHistoryStepRunsPage));
                    Assert.NotEmpty(Page(c, c.CreateSyncHistoryWorkflowsStepsCountersChannel(workflow.Name, new FilterForRuns(5)), c.GetWorkflowSyncHistoryStepCountersPage));
                    var provisioned = Page(c, c.CreateSyncHistoryWorkflowStepsCountersChannel(run), c.GetWorkflowSyncHistoryStepCountersPage).Single(k => k.CounterType == QcCounterType.SuccessOperations);
                    Assert.Equal(1, provisioned.Value);
                    var operation = Page(c, c.CreateSyncHistoryWorkflowStepCounterOperationsChannel(provisioned, new FilterForOperations(10, null, null)), c.GetWorkflowSyncHistoryOperationsPage).Single();
                    Assert.Equal("cn=Alpha," + src, operation.SrcObject.Path, StringComparer.OrdinalIgnoreCase);
                    Assert.Equal(SyncSettingsType.Provision, operation.StepType);
                    return 0;
                });

                ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowQuickRun(workflow.Id, null, true)));
                ServerCalls.Qc(server, c => { c.DeleteWorkflow(workflow.Id); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(source.Id); c.DeleteConnection(target.Id); return 0; });
            }
            finally
            {
                Ldap("ldapdelete", "-r " + ou);
            }
        }

        private static IList<T> Page<T>(IQCSyncHistoryReaderContract reader, Guid channel, Func<Guid, int, IList<T>> read)
        {
            var page = read(channel, 100);
            Assert.True(reader.CloseSyncHistoryChannel(channel));
            return page;
        }

        /// <summary>The console corrects a test-mode mapping run by hand and reads the committed run's details; the public objects reader maps and unmaps two objects.</summary>
        [Fact]
        public void AMappingRunIsCorrectedByHandInTestMode_ItsDetailsAreRead_AndThePublicReaderMapsAndUnmaps()
        {
            string ou = Containers("Alpha,src", "Gamma,src", "Alpha,dst", "Beta,dst"), src = "ou=src," + ou, dst = "ou=dst," + ou;
            try
            {
                var (source, target, pair, types) = Linked(ou);
                // objects of the same cn are mapped
                var rule = types.CreateNewMappingRule();
                var condition = types.CreateNewMappingCondition();
                foreach (var id in new[] { source.Id, target.Id })
                {
                    condition.ValueRule[id] = ValueGenerationRuleFactory.CreateAttributeValueRule();
                    condition.ValueRule[id].AsAttributeValueRule.SourceAttributeName = "cn";
                }
                rule.Add(condition);
                types.MappingRules.Add(rule);
                ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); return 0; });
                long run = ServerCalls.Qc(server, c => c.StartMappingRun(pair.Id, types.Id, false));
                var history = server.Clients.GetQCSyncHistoryManager();
                Func<bool, QcMappingRunSummary> wait = finished =>
                {
                    QcMappingRunSummary read = null;
                    for (int i = 0; i < 240 && (read == null || (finished ? !read.IsFinished : read.MappingRunCounters.ObjectsToMap?.Value != 1)); i++, Thread.Sleep(500))
                        read = RunningServer.Call(() => history.GetMappingRunSummary(run));
                    return read;
                };
                // in test mode, the console maps Gamma to Beta by hand and takes it back
                var summary = wait(false);
                Func<Guid, SystemEntry> notMapped = id => RunningServer.Call(() => history.GetMappingRunDetails(summary).GetNotMappedObjects(id).Single());
                var manual = new ManualMappingOperation(source.Id, target.Id) { SourceObject = notMapped(source.Id), TargetObject = notMapped(target.Id) };
                Func<List<QcMappedObjectsPair>> toMap = () => RunningServer.Call(() => history.GetMappingRunDetails(summary).GetObjectsToMap().ToList());
                ServerCalls.Qc(server, c => { c.SaveManualMappingOperation(run, manual); return 0; });
                var gammaBeta = toMap().Single(p => p.GetObject(source.Id).Name == "Gamma").InternalMappingOperation;
                ServerCalls.Qc(server, c => { c.UndoMappingOperation(run, gammaBeta); return 0; });
                Assert.Equal("Alpha", toMap().Single().GetObject(source.Id).Name);
                for (int i = 0; ; i++, Thread.Sleep(500))
                {
                    try { ServerCalls.Qc(server, c => { c.CommitMappingRun(run); return 0; }); break; }
                    catch (System.ServiceModel.FaultException) when (i < 240) { }
                }
                summary = wait(true);
                RunningServer.Call(() =>
                {
                    Assert.Contains(history.GetMappingRunSummaries(new QcMappingSyncHistoryQueryFilter()), r => r.RunId == run);
                    var details = history.GetMappingRunDetails(summary);
                    var gamma = details.GetNotMappedObjects(source.Id).Single();
                    Assert.Equal("cn=Gamma," + src, gamma.Path, StringComparer.OrdinalIgnoreCase);
                    Assert.Equal("cn=Alpha," + dst, details.GetObjectsMappedInThisRun().Single().Operation.GetObject(target.Id).Path, StringComparer.OrdinalIgnoreCase);
                    Assert.Empty(details.GetMappedObjects()); // mapped before this run
                    Assert.Single(details.GetObjectsToMap());
                    Assert.Empty(details.GetDuplicates(source.Id, gamma, null));
                    Assert.Empty(details.GetRelatedObjects(source.Id, gamma));
                });

                ServerCalls.Channel<IQCObjectsReaderContract, int>("QCObjectsReader", r =>
                {
                    Func<Connection, string, QCObjectEntry> single = (connection, name) => r.GetObjectsPage(r.CreateObjectsChannel(connection.Name, Role, new FilterForObjects(new Hashtable())), 10).Single(o => o.ObjectEntry.Name == name);
                    QCObjectEntry a = single(source, "Gamma"), b = single(target, "Beta");
                    Assert.True(r.MapObjects(a, b, out string error), error);
                    Assert.Equal(b.ObjectEntry.Path, r.GetMappedObjectsPage(r.CreateMappedObjectsChannel(a), 10).Single().ObjectEntry.Path);
                    Assert.True(r.UnmapObjects(a, b, out error), error);
                    Assert.Empty(r.GetMappedObjectsPage(r.CreateMappedObjectsChannel(a), 10));
                    return 0;
                });
                ServerCalls.Qc(server, c => { c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(source.Id); c.DeleteConnection(target.Id); return 0; });
            }
            finally
            {
                Ldap("ldapdelete", "-r " + ou);
            }
        }

        /// <summary>The public API's password jobs on a connection with password sync: a reset, then a change that names the old password.</summary>
        [Fact]
        public void AUsersPasswordIsResetAndChangedThroughThePublicPasswordService()
        {
            string ou = Containers(), dn = "uid=pwuser," + ou;
            Ldap("ldapadd", "", "dn: " + dn + "\nobjectClass: inetOrgPerson\nuid: pwuser\ncn: pw user\nsn: user\nuserPassword: 0ld-Secret\n\n");
            var connection = Directory("passwords", ou);
            connection.PasswordSyncOptions.IsPasswordSyncEnabled = true;
            ServerCalls.Qc(server, c => { c.SaveConnection(connection); return 0; });
            try
            {
                var user = new QCObjectEntry(connection.Name, connection.Id, new SystemEntry { Name = "pwuser", ObjectType = "inetOrgPerson", Path = dn });
                string error = null;
                Assert.True(ServerCalls.Channel<IQCPasswordSyncServiceContract, bool>("QCPasswordSync", c => c.ResetObjectPassword(user, "r3set-Secret", out error)), error);
                LdapConnectorTests.Bind(dn, "r3set-Secret");
                Assert.True(ServerCalls.Channel<IQCPasswordSyncServiceContract, bool>("QCPasswordSync", c => c.SetObjectPassword(user, "r3set-Secret", "n3w-Secret", out error)), error);
                LdapConnectorTests.Bind(dn, "n3w-Secret");
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeleteConnection(connection.Id); return 0; });
                Ldap("ldapdelete", "-r " + ou);
            }
        }
    }
}
