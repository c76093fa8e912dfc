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
using ClientFactory = Torritix.QuickConnect.ServiceModelPublic.ClientFactory;
using ErrorStrings = Torritix.QuickConnect.ServerCommon.Properties.ErrorStrings;
using IQcService = Torritix.QuickConnect.ServiceModel.Internal.IQcService;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The server's jobs that need connections: workflow and mapping runs, one object through one step, and the objects
    /// reader, on two GenericLDAP-connector connections to slapd (organizationalRole entries in containers of their own).
    /// </summary>
    [Collection(RunningServer.Name)]
    public class ServerRunsTests : IDisposable
    {
        private const string Type = "organizationalRole";
        private readonly RunningServer server;
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string ou, src, dst;
        private readonly Connection source, target;
        private readonly LinkedConnectionsPair pair;
        private readonly LinkedObjectTypesPair types;

        public ServerRunsTests(RunningServer server)
        {
            this.server = server;
            ou = "ou=runs" + tag + ",dc=example,dc=local";
            src = "ou=src," + ou;
            dst = "ou=dst," + ou;
            source = Directory("runs source " + tag, src);
            target = Directory("runs target " + tag, dst);
            pair = new LinkedConnectionsPair(source.Id, target.Id);
            types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(source.Id, target.Id, Type, Type, out _);
        }

        public void Dispose() => Ldap("ldapdelete", "-r " + ou);

        internal static Connection Directory(string name, string scope)
        {
            var connection = new Connection(Guid.NewGuid()) { Name = name, ConnectorId = "GenericLDAPConnector" };
            foreach (var p in LdapConnectorTests.Parameters())
                connection.ConnectionParameters.Add(new ConnectionParameter(p.Name, p.Value, p.Name == "password"));
            connection.UniqueIdAttributes.Add("entryUUID"); // the connector's DefaultAnchor, as the console sets it
            connection.Scope.Add(new ScopeNode(new ContainerNode(scope)));
            return connection;
        }

        /// <summary>An OpenLDAP command-line tool run as the directory's admin; its output.</summary>
        internal static string Ldap(string tool, string arguments, string input = "")
        {
            var info = new ProcessStartInfo(tool, "-x -H ldap://127.0.0.1 -D cn=admin,dc=example,dc=local -w secret " + arguments)
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static void Add(string parent, string name) =>
            Ldap("ldapadd", "", "dn: cn=" + name + "," + parent + "\nobjectClass: " + Type + "\ncn: " + name + "\ndescription: " + name + "\n\n");

        /// <summary>The description of an entry; null when it is not there.</summary>
        private static string Description(string dn)
        {
            var line = Ldap("ldapsearch", "-LLL -s base -b \"" + dn + "\" description").Split('\n').FirstOrDefault(l => l.StartsWith("description: "));
            return line?.Substring(13);
        }

        private T Service<T>(Func<IQcService, T> call) => ServerCalls.Qc(server, call);

        private static ValueGenerationRule Attribute(string name)
        {
            var rule = ValueGenerationRuleFactory.CreateAttributeValueRule();
            rule.AsAttributeValueRule.SourceAttributeName = name;
            return rule;
        }

        /// <summary>The containers, the source entries (description = cn) and target entries; then the connections and their pair saved.</summary>
        private void Prepare(string[] sourceNames, params string[] targetNames)
        {
            Ldap("ldapadd", "", string.Concat(new[] { ou, src, dst }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n")));
            foreach (var name in sourceNames) Add(src, name);
            foreach (var name in targetNames) Add(dst, name);
            Service(c => { c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); return 0; });
        }

        private WorkflowStep Step(string name, SyncSettings settings) => new WorkflowStep
        {
            Name = name, SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = Type, TargetObjectType = Type,
            LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = settings,
        };

        /// <summary>The step added to the workflow, which the server runs (that step alone) and commits.</summary>
        private void Run(Workflow workflow, WorkflowStep step)
        {
            workflow.Steps.Add(step);
            Service(c => { c.SaveWorkflow(workflow); return 0; });
            WaitForWorkflow(Service(c => c.StartWorkflowRun(workflow.Id, new[] { step.Id }, true)));
        }

        private Workflow ProvisioningWorkflow()
        {
            var step = Step("provision", SyncSettingsFactory.CreateProvisionSyncSettings());
            var settings = step.StepSyncSettings.AsProvisionSyncSettings;
            settings.ProvisionFromContainers.Add(new ContainerNode(src)); // a GenericLDAP container's id is its DN
            settings.TargetContainer = new ContainerRule(new ContainerNode(dst));
            settings.NameGenerationRules.Add(Attribute("cn"));
            settings.InitialPopulationRules.Add(new AttributeGenerationRule(Attribute("description"), "description"));
            var workflow = new Workflow { Name = "runs workflow " + tag };
            workflow.Steps.Add(step);
            Service(c => { c.SaveWorkflow(workflow); return 0; });
            return workflow;
        }

        /// <summary>The source objects provisioned by a committing run of the provisioning workflow.</summary>
        private Workflow Provisioned(params string[] names)
        {
            Prepare(names);
            var workflow = ProvisioningWorkflow();
            WaitForWorkflow(Service(c => c.StartWorkflowRun(workflow.Id, null, true)));
            return workflow;
        }

        private void WaitForWorkflow(long runId) => ServerCalls.Finished(server, runId);

        [Fact]
        public void AWorkflowRunInTestModeProvisionsNothing_ItsCommitProvisionsTheSourceObjectsIntoTheTargetContainer()
        {
            Prepare(new[] { "Alpha", "Beta" });
            var workflow = ProvisioningWorkflow();

            long run = Service(c => c.StartWorkflowRun(workflow.Id, null, false));
            Commit(c => { Assert.Null(Description("cn=Alpha," + dst)); c.CommitWorkflowRun(run); }, string.Format(ErrorStrings.WorkflowAlreadyExecuting, workflow.Name));
            WaitForWorkflow(run);

            Assert.Equal("Alpha", Description("cn=Alpha," + dst));
            Assert.Equal("Beta", Description("cn=Beta," + dst));
        }

        [Fact]
        public void OneObjectThroughOneStep_IsProvisionedAtOnce_AndAGoneObjectIsRefused()
        {
            var workflow = Provisioned("Alpha");
            Add(src, "Delta");

            var delta = Service(c => c.RunWorkflowStepWithObject(workflow.Id, workflow.Steps.Single().Id, new SystemEntry { Path = "cn=Delta," + src, ObjectType = Type }));
            Assert.Equal("cn=Delta," + dst, delta.Path, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("Delta", Description("cn=Delta," + dst));
            // an object the run has provisioned already: its target as it stands
            var alpha = Service(c => c.RunWorkflowStepWithObject(workflow.Id, workflow.Steps.Single().Id, new SystemEntry { Path = "cn=Alpha," + src, ObjectType = Type }));
            Assert.Equal("cn=Alpha," + dst, alpha.Path, StringComparer.OrdinalIgnoreCase);

            var fault = ServerCalls.Fault(() => Service(c => c.RunWorkflowStepWithObject(workflow.Id, workflow.Steps.Single().Id, new SystemEntry { Path = "cn=Gone," + src, ObjectType = Type })));
            Assert.Equal("Source object is deleted or out of synchronization scope.", fault.Message);
        }

        [Fact]
        public void AnUpdateStep_WritesTheChangedSourceValueToTheObjectProvisionedFromIt()
        {
            var workflow = Provisioned("Alpha");
            Ldap("ldapmodify", "", "dn: cn=Alpha," + src + "\nchangetype: modify\nreplace: description\ndescription: changed\n\n");

            var update = Step("update", SyncSettingsFactory.CreateUpdateSyncSettings());
            update.StepSyncSettings.AsUpdateSyncSettings.UpdateRules.Add(new AttributeGenerationRule(Attribute("description"), "description"));
            Run(workflow, update);

            Assert.Equal("changed", Description("cn=Alpha," + dst));
        }

        [Fact]
        public void ADeprovisioningStep_DeletesTheObjectProvisionedFromADeletedOne()
        {
            var workflow = Provisioned("Alpha", "Beta", "Gamma");
            Ldap("ldapdelete", "cn=Beta," + src + " cn=Gamma," + src);
            // an entry under Gamma's target: the directory refuses to delete it
            Ldap("ldapadd", "", "dn: cn=Child,cn=Gamma," + dst + "\nobjectClass: device\ncn: Child\n\n");

            var deprovision = Step("deprovision", SyncSettingsFactory.CreateDeprovisionSyncSettings());
            deprovision.StepSyncSettings.AsDeprovisionSyncSettings.Criteria = DeprovisionCriteria.IsDeleted;
            deprovision.StepSyncSettings.AsDeprovisionSyncSettings.Action = DeprovisionAction.Delete;
            workflow.Steps.Add(deprovision);
            Service(c => { c.SaveWorkflow(workflow); return 0; });
            long run = Service(c => c.StartWorkflowRun(workflow.Id, new[] { deprovision.Id }, true));
            Assert.Equal(QcRunStatus.PartialSuccess, ServerCalls.Until(() => RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetWorkflowRunSummary(run)), s => s.IsFinished).Status);

            Assert.Null(Description("cn=Beta," + dst));
            Assert.Equal("Alpha", Description("cn=Alpha," + dst));
            // the target that stays stays in the target's connector space too
            Assert.Equal("Gamma", Description("cn=Gamma," + dst));
            Assert.Equal(new[] { "Alpha", "Gamma" }, Reader(r => Objects(r, target)).Select(o => o.ObjectEntry.Name).OrderBy(n => n));
        }

        private void WaitForMapping(long runId) => ServerCalls.MappingFinished(server, runId);

        /// <summary>Commits a run in test mode once it has calculated (before, the server refuses a second run of the same item).</summary>
        private void Commit(Action<IQcService> commit, string running)
        {
            for (int i = 0; ; i++, Thread.Sleep(500))
            {
                try { Service(c => { commit(c); return 0; }); return; }
                catch (System.ServiceModel.FaultException e) when (i < 240 && e.Message == running) { }
            }
        }

        private void CommitMapping(long runId)
        {
            Commit(c => c.CommitMappingRun(runId), ErrorStrings.MappingAlreadyExecuting);
            WaitForMapping(runId);
        }

        private T Reader<T>(Func<IQCObjectsReaderContract, T> call) => RunningServer.Call(() =>
        {
            using (var reader = CommunicationUtils.CreateConfiguredClient<IQCObjectsReaderContract, QCObjectsReaderClient>(new QcCommunicationProvider(new QcServiceConnectionParameters("localhost", 8733)),
                (b, a) => new ClientFactory().CreateQCObjectsReader(b, a), "QCObjectsReader", "Torritix.QuickConnect.Server"))
                return call(reader.Client);
        });

        /// <summary>The objects of a connection's connector space, as the objects reader gives them.</summary>
        private static IList<QCObjectEntry> Objects(IQCObjectsReaderContract reader, Connection connection) =>
            reader.GetObjectsPage(reader.CreateObjectsChannel(connection.Name, Type, new FilterForObjects(new Hashtable())), 100);

        /// <summary>The source objects as the server's objects reader (024) gives them, each with the paths of its mapped objects.</summary>
        private ILookup<string, string> ObjectsReader() => Reader(reader => Objects(reader, source).SelectMany(o => reader.GetMappedObjectsPage(reader.CreateMappedObjectsChannel(o), 100)
            .Select(m => m.ObjectEntry.Path.ToLowerInvariant()).DefaultIfEmpty().Select(m => Tuple.Create(o.ObjectEntry.Name, m))).ToLookup(t => t.Item1, t => t.Item2));

        /// <summary>The mapping rule: source cn = target description.</summary>
        private void MapByName()
        {
            var rule = types.CreateNewMappingRule();
            var condition = types.CreateNewMappingCondition();
            condition.ValueRule[source.Id] = Attribute("cn");
            condition.ValueRule[target.Id] = Attribute("description");
            rule.Add(condition);
            types.MappingRules.Add(rule);
            Service(c => { c.SaveLinkedConnectionsPair(pair); return 0; });
        }

        [Fact]
        public void AMappingRunMapsByTheRule_TheObjectsReaderShowsIt_AndAnUnmappingRunUndoesIt()
        {
            Prepare(new[] { "Gamma", "Zeta" }, "Gamma", "Eta");
            MapByName();

            long run = Service(c => c.StartMappingRun(pair.Id, types.Id, true));
            WaitForMapping(run);
            Assert.Equal(source.Name, ServerCalls.Channel<IQcSyncHistory, string>("QcSyncHistory", c => c.GetMappingRunConfiguration(run).Connection(source.Id).Name));
            var mapped = ObjectsReader();
            Assert.Equal(new[] { ("cn=Gamma," + dst).ToLowerInvariant() }, mapped["Gamma"]);
            Assert.Equal(new string[] { null }, mapped["Zeta"]);

            // an unmapping run only calculates; its commit unmaps
            CommitMapping(Service(c => c.StartUnmappingRun(pair.Id, types.Id)));
            Assert.Equal(new string[] { null }, ObjectsReader()["Gamma"]);

            // the objects reader maps two objects by hand
            Assert.True(Reader(r => r.MapObjects(Objects(r, source).Single(o => o.ObjectEntry.Name == "Zeta"), Objects(r, target).Single(o => o.ObjectEntry.Name == "Eta"), out _)));
            Assert.Equal(new[] { ("cn=Eta," + dst).ToLowerInvariant() }, ObjectsReader()["Zeta"]);
        }

        [Fact]
        public void ATestModeMappingRunMapsNothingUntilCommitted_AQuickRunReadsTheConnectorSpace()
        {
            Prepare(new[] { "Gamma" }, "Gamma", "Theta");
            MapByName();

            long run = Service(c => c.StartMappingRun(pair.Id, types.Id, false));
            QcCounter toMap = null;
            for (int i = 0; i < 240 && (toMap == null || toMap.Value == 0); i++, Thread.Sleep(500))
                toMap = RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetMappingRunSummary(run)).MappingRunCounters.ObjectsToMap;
            Assert.Equal(1, toMap.Value);
            Assert.Empty(ObjectsReader()["Gamma"].Where(m => m != null));
            CommitMapping(run);
            Assert.Equal(new[] { ("cn=Gamma," + dst).ToLowerInvariant() }, ObjectsReader()["Gamma"]);

            // Theta is new to the directory only: a quick run takes the objects the last run left in the connector space
            Add(src, "Theta");
            WaitForMapping(Service(c => c.StartQuickMappingRun(pair.Id, types.Id, true)));
            Assert.False(ObjectsReader().Contains("Theta"));
            WaitForMapping(Service(c => c.StartMappingRun(pair.Id, types.Id, true)));
            Assert.Equal(new[] { ("cn=Theta," + dst).ToLowerInvariant() }, ObjectsReader()["Theta"]);
        }
    }
}
