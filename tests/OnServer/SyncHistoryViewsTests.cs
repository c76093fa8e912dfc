using System;
using System.Linq;
using System.Threading;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Tests.AdConnectors;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The console's views of what a run loaded beside its objects: reference attributes (DN values), parents, and the
    /// reference, back-sync and nested operations of an operation; on GenericLDAP connections to slapd, whose connector
    /// has no reference support (it gives a reference attribute no values), with organizationalRole entries.
    /// </summary>
    [Collection(RunningServer.Name)]
    public class SyncHistoryViewsTests : IDisposable
    {
        private const string Role = "organizationalRole", Occupant = "roleOccupant";
        private readonly RunningServer server;
        private readonly string ou = "ou=h3" + Guid.NewGuid().ToString("N").Substring(0, 8) + ",dc=example,dc=local";

        public SyncHistoryViewsTests(RunningServer server) { this.server = server; }

        public void Dispose() => ServerRunsTests.Ldap("ldapdelete", "-r " + ou);

        internal static ValueGenerationRule Attribute(string name, ObjectRule of = null)
        {
            var rule = ValueGenerationRuleFactory.CreateAttributeValueRule();
            rule.AsAttributeValueRule.SourceAttributeName = name;
            rule.AsAttributeValueRule.ObjectRule = of;
            return rule;
        }

        /// <summary>The LDIF of AD users (with an sn) and of a global group with the given members.</summary>
        internal static string AdUsersAndGroup(string group, string[] users, params string[] members)
        {
            Func<string, string> ad = dn => "objectClass: adObject\ncn: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\nobjectSid:: AQUAAAAAAAUVAAAAAQAAAAIAAAADAAAAUwQAAA==\n";
            return string.Concat(users.Select(dn => "dn: " + dn + "\nobjectClass: user\n" + ad(dn) + "sn: S\nobjectCategory: person\n\n"))
                + "dn: " + group + "\nobjectClass: group\n" + ad(group) + "objectCategory: group\ngroupType: -2147483646\n" + string.Concat(members.Select(m => "member: " + m + "\n")) + "\n";
        }

        /// <summary>A saved AD connection to slapd whose scope is the container at the path.</summary>
        internal static Connection AdConnection(RunningServer server, string scope)
        {
            var c = Ldap.Connection("bindOptions", "DomainController", "domainController", Ldap.Server, "user", Ldap.Admin, "password", Ldap.Secret, "use-service-account", "false", "ssl-options", "None");
            (c.Name, c.ConnectorId) = ("refs " + scope, "AdConnector");
            c.UniqueIdAttributes.Add("objectGUID");
            ServerCalls.Qc(server, q => { q.SaveConnection(c); return 0; });
            c.Scope.Add(new ScopeNode(new ContainerNode(RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient()) { proxy.Client.Connect(c); return proxy.Client.LookupContainerByPath(scope).Id; }
            }))));
            return c;
        }

        private static T Views<T>(Func<IQcSyncHistory, T> call) => ServerCalls.Channel<IQcSyncHistory, T>("QcSyncHistory", call);

        /// <summary>
        /// Boss (roleOccupant: Alpha) is provisioned with a rule on its occupants and one on its parent's ou: the step run's
        /// views show the parent and the reference attribute that the run loaded, with the values, the occupants not mapped
        /// and the reference, back-sync and nested operations that the run had (none); a mapping run loads neither.
        /// </summary>
        [Fact]
        public void AStepRunShowsTheParentsAndReferenceAttributesThatItLoaded_AMappingRunLoadsNone()
        {
            string src = "ou=src," + ou, dst = "ou=dst," + ou, groups = "ou=groups," + src, alpha = "cn=Alpha," + src;
            ServerRunsTests.Ldap("ldapadd", "", string.Concat(new[] { ou, src, dst, groups }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n"))
                + "dn: " + alpha + "\nobjectClass: " + Role + "\ncn: Alpha\n\ndn: cn=Boss," + groups + "\nobjectClass: " + Role + "\ncn: Boss\n" + Occupant + ": " + alpha + "\n\n");
            var source = ServerRunsTests.Directory("h3 source " + ou, src);
            var target = ServerRunsTests.Directory("h3 target " + ou, dst);
            var pair = new LinkedConnectionsPair(source.Id, target.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(source.Id, target.Id, Role, Role, out _);
            var step = new WorkflowStep
            {
                Name = "boss", SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = Role, TargetObjectType = Role,
                LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings(),
            };
            var settings = step.StepSyncSettings.AsProvisionSyncSettings;
            settings.ProvisionFromContainers.Add(new ContainerNode(groups));
            settings.TargetContainer = new ContainerRule(new ContainerNode(dst));
            settings.NameGenerationRules.Add(Attribute("cn"));
            settings.InitialPopulationRules.Add(new AttributeGenerationRule(Attribute(Occupant), Occupant));
            var parent = ObjectRule.CreateParentContainerRule();
            parent.AsParentContainerRule.ParentContainerType = "organizationalUnit";
            settings.InitialPopulationRules.Add(new AttributeGenerationRule(Attribute("ou", parent), "description"));
            var workflow = new Workflow { Name = "h3 views " + ou };
            workflow.Steps.Add(step);
            ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(workflow); return 0; });
            try
            {
                long run = ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, null, true))).RunId;
                var history = server.Clients.GetQCSyncHistoryManager();

                var stepRun = RunningServer.Call(() => history.GetWorkflowStepRunSummaries(run).Single());
                var details = history.GetWorkflowStepRunDetails(stepRun);
                var boss = RunningServer.Call(() => details.GetSourceProcessedObjects().Single(e => e.Name == "Boss"));
                var operation = RunningServer.Call(() => details.GetSuccessOperations().Single().Operation);
                string written = ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"cn=Boss," + dst + "\" cn description");
                Assert.Contains("cn: Boss", written);
                Assert.Contains("description: groups", written);
                RunningServer.Call(() =>
                {
                    // the public API's details of the step run: the run asked for Boss's occupants, the connector gave none
                    Assert.Equal(new[] { Occupant }, details.GetAvailableSrcReferenceAttributes(boss).ToArray());
                    Assert.Empty(details.GetSrcReferenceAttributeValues(boss, Occupant));
                    Assert.Empty(details.GetValuesOfNotMappedSrcReferenceAttribute(boss, Occupant));
                    Assert.Empty(details.GetOperationsForTgtReferenceAttributeValues(operation, Occupant));
                });
                Views(c =>
                {
                    // the console's: the parent the run read for Boss's description, Boss's info icon, the operation's
                    // back-sync values and nested operations
                    Assert.Equal(groups, c.GetLoadedParent(run, stepRun.StepRunId, source.Id, boss).Path, StringComparer.OrdinalIgnoreCase);
                    Assert.Equal(InfoObjectType.None, c.GetInfoMessageType(run, stepRun.StepRunId, boss, source.Id));
                    Assert.Empty(c.GetReferenceOperationValues(c.CreateBackSyncReferenceOperationValuesChannel(operation.InternalOperation, "seeAlso", new PropertyFilter[0]), 10));
                    Assert.Empty(c.GetNestedOperationValues(c.CreateNestedOperationValuesChannel(operation.InternalOperation, "Reference." + Occupant + "." + Role, new OperationPropertyFilter[0]), 10));
                    return 0;
                });

                // a mapping run of the same objects loads no references and no parents
                var rule = types.CreateNewMappingRule();
                var condition = types.CreateNewMappingCondition();
                condition.ValueRule[source.Id] = Attribute("cn");
                condition.ValueRule[target.Id] = Attribute("cn");
                rule.Add(condition);
                types.MappingRules.Add(rule);
                ServerCalls.Qc(server, c => { c.SaveLinkedConnectionsPair(pair); return 0; });
                long mapping = ServerCalls.MappingFinished(server, ServerCalls.Qc(server, c => c.StartMappingRun(pair.Id, types.Id, true))).RunId;
                Views(c =>
                {
                    Assert.Empty(c.GetLoadedReferenceAttributes(mapping, source.Id, boss));
                    Assert.Null(c.GetLoadedParent(mapping, source.Id, boss));
                    Assert.Empty(c.GetSystemEntries(c.CreateReferenceAttributeValuesChannel(mapping, source.Id, boss, Occupant, new PropertyFilter[0]), 10));
                    Assert.Equal(InfoObjectType.None, c.GetInfoMessageType(mapping, boss, source.Id));
                    return 0;
                });
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeleteWorkflow(workflow.Id); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(source.Id); c.DeleteConnection(target.Id); return 0; });
            }
        }

        /// <summary>
        /// An AD group's member (DN syntax, which the AD connector's schema gives as an object reference) copied to
        /// roleOccupant is a reference rule: the step run loads the example group Staff's members and shows them, none mapped.
        /// An update whose value rule reads the members' names loads them too, and maps none: it shows none not mapped.
        /// </summary>
        [Fact]
        public void AnAdStepRunShowsTheMembersThatItLoaded()
        {
            string dst = "ou=dst," + ou;
            ServerRunsTests.Ldap("ldapadd", "", string.Concat(new[] { ou, dst }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n")));
            var ad = Ldap.Connection("bindOptions", "DomainController", "domainController", Ldap.Server, "user", Ldap.Admin, "password", Ldap.Secret, "use-service-account", "false", "ssl-options", "None");
            (ad.Name, ad.ConnectorId) = ("h8 ad " + ou, "AdConnector");
            ad.UniqueIdAttributes.Add("objectGUID");
            var target = ServerRunsTests.Directory("h8 target " + ou, dst);
            var pair = new LinkedConnectionsPair(ad.Id, target.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(ad.Id, target.Id, "group", Role, out _);
            var step = new WorkflowStep
            {
                Name = "staff", SourceConnectionId = ad.Id, TargetConnectionId = target.Id, SourceObjectType = "group", TargetObjectType = Role,
                LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings(),
            };
            var settings = step.StepSyncSettings.AsProvisionSyncSettings;
            settings.TargetContainer = new ContainerRule(new ContainerNode(dst));
            settings.NameGenerationRules.Add(Attribute("cn"));
            settings.InitialPopulationRules.Add(new AttributeGenerationRule(Attribute("member"), Occupant));
            var workflow = new Workflow { Name = "h8 ad " + ou };
            workflow.Steps.Add(step);
            ServerCalls.Qc(server, c => { c.SaveConnection(ad); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(workflow); return 0; });
            try
            {
                long run = ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, null, true))).RunId;
                var history = server.Clients.GetQCSyncHistoryManager();
                var stepRun = RunningServer.Call(() => history.GetWorkflowStepRunSummaries(run).Single());
                var staff = RunningServer.Call(() => history.GetWorkflowStepRunDetails(stepRun).GetSourceProcessedObjects().Single(e => e.Name == "Staff"));
                var members = new[] { "cn=John Smith,ou=People,dc=example,dc=local", "cn=Jane Doe,ou=People,dc=example,dc=local" };
                Views(c =>
                {
                    Assert.Equal(new[] { "member" }, c.GetLoadedReferenceAttributes(run, stepRun.StepRunId, ad.Id, staff).ToArray());
                    Assert.Equal(members, c.GetSystemEntries(c.CreateReferenceAttributeValuesChannel(run, stepRun.StepRunId, ad.Id, staff, "member", new PropertyFilter[0]), 10).Select(e => e.Path).ToArray(), StringComparer.OrdinalIgnoreCase);
                    Assert.Equal(members, c.GetSystemEntries(c.CreateSourceNotMappedReferenceAttributeValuesChannel(run, stepRun.StepRunId, staff, "member", new PropertyFilter[0]), 10).Select(e => e.Path).ToArray(), StringComparer.OrdinalIgnoreCase);
                    return 0;
                });

                // the step made an update of Staff's description from its members' names: the run loads the members
                // for that value rule (no reference rule), and no reference to map
                var membersOf = ObjectRule.CreateReferencedObjectRule();
                (membersOf.AsReferencedObjectRule.ReferenceAttribute, membersOf.AsReferencedObjectRule.ReferencedObjectType) = ("member", "user");
                step.StepSyncSettings = SyncSettingsFactory.CreateUpdateSyncSettings();
                step.StepSyncSettings.AsUpdateSyncSettings.UpdateRules.Add(new AttributeGenerationRule(Attribute("cn", membersOf), "description"));
                run = ServerCalls.Finished(server, ServerCalls.Qc(server, c => { c.SaveWorkflow(workflow); return c.StartWorkflowRun(workflow.Id, null, true); })).RunId;
                stepRun = RunningServer.Call(() => history.GetWorkflowStepRunSummaries(run).Single());
                Views(c =>
                {
                    Assert.Equal(new[] { "member" }, c.GetLoadedReferenceAttributes(run, stepRun.StepRunId, ad.Id, staff).ToArray());
                    Assert.Empty(c.GetSystemEntries(c.CreateSourceNotMappedReferenceAttributeValuesChannel(run, stepRun.StepRunId, staff, "member", new PropertyFilter[0]), 10));
                    return 0;
                });
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeleteWorkflow(workflow.Id); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(ad.Id); c.DeleteConnection(target.Id); return 0; });
            }
        }

        /// <summary>
        /// Reference resolution in runs between two AD connections: a container with two users and a group of both; one
        /// workflow provisions the users to another container, the next the group, with its members: the new group's
        /// members are the users' provisioned objects, and the operation's reference values show them.
        /// </summary>
        [Fact]
        public void AGroupsMembersAreWrittenAsTheObjectsTheirUsersWereProvisionedAs()
        {
            string src = "ou=src," + ou, dst = "ou=dst," + ou, u1 = "cn=U1," + src, u2 = "cn=U2," + src;
            ServerRunsTests.Ldap("ldapadd", "", string.Concat(new[] { ou, src, dst }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n"))
                + AdUsersAndGroup("cn=G," + src, new[] { u1, u2 }, u1, u2));
            Connection source = AdConnection(server, src), target = AdConnection(server, dst);
            var pair = new LinkedConnectionsPair(source.Id, target.Id);
            var workflows = new System.Collections.Generic.List<Workflow>();
            foreach (var type in new[] { "user", "group" })
            {
                var step = new WorkflowStep
                {
                    Name = type, SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = type, TargetObjectType = type, LinkedConnectionsPairId = pair.Id,
                    LinkedObjectTypesPairId = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(source.Id, target.Id, type, type, out _).Id, StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings(),
                };
                step.StepSyncSettings.AsProvisionSyncSettings.TargetContainer = new ContainerRule(new ContainerNode(target.Scope.Single().Container.ContainerId));
                step.StepSyncSettings.AsProvisionSyncSettings.NameGenerationRules.Add(Attribute("cn"));
                // a user needs its sn (inetOrgPerson's), the group its members
                step.StepSyncSettings.AsProvisionSyncSettings.InitialPopulationRules.Add(type == "user" ? new AttributeGenerationRule(Attribute("sn"), "sn") : new AttributeGenerationRule(Attribute("member"), "member"));
                workflows.Add(new Workflow { Name = "refs " + type + " " + ou });
                workflows.Last().Steps.Add(step);
            }
            ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); workflows.ForEach(c.SaveWorkflow); return 0; });
            try
            {
                var history = server.Clients.GetQCSyncHistoryManager();
                long run = 0;
                foreach (var workflow in workflows)
                    run = ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, null, true))).RunId;

                var members = new[] { "cn=U1," + dst, "cn=U2," + dst };
                var groupStep = RunningServer.Call(() => history.GetWorkflowStepRunSummaries(run).Single());
                var operation = RunningServer.Call(() => history.GetWorkflowStepRunDetails(groupStep).GetSuccessOperations().Single().Operation);
                string written = ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"cn=G," + dst + "\" member");
                Assert.Equal(members, written.Split('\n').Where(l => l.StartsWith("member: ")).Select(l => l.Substring(8)).OrderBy(v => v), StringComparer.OrdinalIgnoreCase);
                Views(c =>
                {
                    Assert.Equal(members, c.GetReferenceOperationValues(c.CreateReferenceOperationValuesChannel(operation.InternalOperation, "member", new PropertyFilter[0]), 10)
                        .Select(v => v.ValueSystemEntry.Path).OrderBy(v => v), StringComparer.OrdinalIgnoreCase);
                    return 0;
                });
            }
            finally
            {
                ServerCalls.Qc(server, c => { workflows.ForEach(w => c.DeleteWorkflow(w.Id)); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(source.Id); c.DeleteConnection(target.Id); return 0; });
            }
        }
    }
}
