using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The rollback of operations that committed runs applied (IQcRollback through the public API's rollback manager), on two
    /// GenericLDAP connections to slapd (ServerRunsTests' connections and OpenLDAP tools).
    /// </summary>
    [Collection(RunningServer.Name)]
    public class RollbackTests : IDisposable
    {
        private const string Type = "organizationalRole";
        private readonly RunningServer server;
        private readonly string ou = "ou=rollback" + Guid.NewGuid().ToString("N").Substring(0, 8) + ",dc=example,dc=local";
        private readonly Connection source, target;
        private readonly Workflow workflow = new Workflow { Name = "s4h2 rollback " + Guid.NewGuid().ToString("N") };

        public RollbackTests(RunningServer server)
        {
            this.server = server;
            source = ServerRunsTests.Directory(workflow.Name + " source", "ou=src," + ou);
            target = ServerRunsTests.Directory(workflow.Name + " target", "ou=dst," + ou);
            ServerRunsTests.Ldap("ldapadd", "", string.Concat(new[] { ou, "ou=src," + ou, "ou=dst," + ou }.Select(dn => "dn: " + dn + "\nobjectClass: organizationalUnit\nou: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\n\n"))
                + "dn: cn=Alpha,ou=src," + ou + "\nobjectClass: " + Type + "\ncn: Alpha\ndescription: Alpha\n\n");
            var pair = new LinkedConnectionsPair(source.Id, target.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(source.Id, target.Id, Type, Type, out _);
            var description = ValueGenerationRuleFactory.CreateAttributeValueRule();
            description.AsAttributeValueRule.SourceAttributeName = "description";
            var name = ValueGenerationRuleFactory.CreateAttributeValueRule();
            name.AsAttributeValueRule.SourceAttributeName = "cn";
            foreach (var settings in new[] { SyncSettingsFactory.CreateProvisionSyncSettings(), SyncSettingsFactory.CreateUpdateSyncSettings(), SyncSettingsFactory.CreateDeprovisionSyncSettings() })
                workflow.Steps.Add(new WorkflowStep
                {
                    Name = settings.Type.ToString(), SourceConnectionId = source.Id, TargetConnectionId = target.Id, SourceObjectType = Type, TargetObjectType = Type,
                    LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = settings,
                });
            var provision = workflow.Steps[0].StepSyncSettings.AsProvisionSyncSettings;
            provision.ProvisionFromContainers.Add(new ContainerNode("ou=src," + ou));
            provision.TargetContainer = new ContainerRule(new ContainerNode("ou=dst," + ou));
            provision.NameGenerationRules.Add(name);
            provision.InitialPopulationRules.Add(new AttributeGenerationRule(description, "description"));
            workflow.Steps[1].StepSyncSettings.AsUpdateSyncSettings.UpdateRules.Add(new AttributeGenerationRule(description, "description"));
            workflow.Steps[2].StepSyncSettings.AsDeprovisionSyncSettings.Criteria = DeprovisionCriteria.IsDeleted;
            workflow.Steps[2].StepSyncSettings.AsDeprovisionSyncSettings.Action = DeprovisionAction.Delete;
            ServerCalls.Qc(server, c => { c.SaveConnection(source); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(workflow); return 0; });
        }

        public void Dispose() => ServerRunsTests.Ldap("ldapdelete", "-r " + ou);

        /// <summary>A committing run of one step of the workflow; the operation it applied, as the step run's details give it.</summary>
        private QcOperationResult Run(int step) => Run(workflow, step).Single();

        private QcOperationResult[] Run(Workflow workflow, int step)
        {
            long runId = ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, new[] { workflow.Steps[step].Id }, true))).RunId;
            var history = server.Clients.GetQCSyncHistoryManager();
            return RunningServer.Call(() => history.GetWorkflowStepRunDetails(history.GetWorkflowStepRunSummaries(runId).Single()).GetSuccessOperations().ToArray());
        }

        private void Rollback(QcOperationResult operation) => RunningServer.Call(() => server.Clients.CreateRollbackManager().Rollback(operation));

        private string Description() => ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"cn=Alpha,ou=dst," + ou + "\" description")
            .Split('\n').FirstOrDefault(l => l.StartsWith("description: "))?.Substring(13);

        /// <summary>
        /// A step of the AD workflow from ads to adt, named by its type and number; a provisioning step creates the objects
        /// by cn in adt's scope and fills the rule's attribute.
        /// </summary>
        private static WorkflowStep AdStep(Workflow workflow, LinkedConnectionsPair pair, Connection ads, Connection adt, string type, SyncSettings settings, AttributeGenerationRule rule)
        {
            var step = new WorkflowStep
            {
                Name = type + workflow.Steps.Count, SourceConnectionId = ads.Id, TargetConnectionId = adt.Id, SourceObjectType = type, TargetObjectType = type, LinkedConnectionsPairId = pair.Id,
                LinkedObjectTypesPairId = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(ads.Id, adt.Id, type, type, out _).Id, StepSyncSettings = settings,
            };
            if (settings.Type == SyncSettingsType.Provision)
            {
                settings.AsProvisionSyncSettings.TargetContainer = new ContainerRule(new ContainerNode(adt.Scope.Single().Container.ContainerId));
                settings.AsProvisionSyncSettings.NameGenerationRules.Add(SyncHistoryViewsTests.Attribute("cn"));
                settings.AsProvisionSyncSettings.InitialPopulationRules.Add(rule);
            }
            return step;
        }

        /// <summary>
        /// What a domain controller gives the objects G, U1 and U2 that it creates in the container (the AD connector imports
        /// users and groups by them), and G's manager U1.
        /// </summary>
        private static string AsADomainControllerMadeThem(string dst) =>
            "dn: cn=G," + dst + "\nchangetype: modify\nadd: objectClass\nobjectClass: adObject\n-\nadd: objectCategory\nobjectCategory: group\n-\nadd: groupType\ngroupType: -2147483646\n-\nadd: managedBy\nmanagedBy: cn=U1," + dst + "\n\n"
            + string.Concat(new[] { "U1", "U2" }.Select(u => "dn: cn=" + u + "," + dst + "\nchangetype: modify\nadd: objectClass\nobjectClass: adObject\n-\nadd: objectCategory\nobjectCategory: person\n-\nadd: objectSid\nobjectSid:: AQUAAAAAAAUVAAAAAQAAAAIAAAADAAAAUwQAAA==\n\n"));

        [Fact]
        public void AnAppliedUpdateAndProvisionAreRolledBack_TheObjectIsAsBefore_AndTheSyncHistoryRecordsTheRollbacks()
        {
            var provisioned = Run(0);
            ServerRunsTests.Ldap("ldapmodify", "", "dn: cn=Alpha,ou=src," + ou + "\nchangetype: modify\nreplace: description\ndescription: changed\n\n");
            var updated = Run(1);
            Assert.Equal("changed", Description());

            Rollback(updated);
            Assert.Equal("Alpha", Description());
            Rollback(provisioned);
            Assert.Null(Description());

            var rollbacks = RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetOperationResults(new QcOperationResultsFilter { TargetConnectionId = target.Id })
                .Where(r => r.Operation.IsRollback).ToList());
            Assert.Equal(new[] { QcOperationType.Provision, QcOperationType.Update }, rollbacks.Select(r => r.Operation.Type).ToArray());
            Assert.All(rollbacks, r => Assert.False(r.IsFailed, r.ErrorMessage));
        }

        /// <summary>
        /// Between two AD connections (SyncHistoryViewsTests'): the users U1 and U2 are provisioned, then the group G with
        /// its member U1; U2 joins G and an update adds U2's object to the new group's members, writes G's name to the
        /// description of the member that the new group had (a nested operation), and the new group's name and manager
        /// (managedBy, a reference) back to G (back-sync): its rollback deletes the member, the descriptions and the manager. A
        /// deprovisioning that modifies G (it meets the conditions, none) does the same but the back-sync.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AChangeOfAGroupsMembersIsRolledBack_TheAddedMemberTheNestedAndTheBackSyncUpdatesAreUndone(bool deprovisioning)
        {
            string src = "ou=src," + ou, dst = "ou=dst," + ou, u1 = "cn=U1," + src, u2 = "cn=U2," + src;
            ServerRunsTests.Ldap("ldapadd", "", SyncHistoryViewsTests.AdUsersAndGroup("cn=G," + src, new[] { u1, u2 }, u1));
            Connection ads = SyncHistoryViewsTests.AdConnection(server, src), adt = SyncHistoryViewsTests.AdConnection(server, dst);
            var pair = new LinkedConnectionsPair(ads.Id, adt.Id);
            var groups = new Workflow { Name = "rollback refs " + ou };
            foreach (var (type, attribute) in new[] { ("user", "sn"), ("group", "member"), ("group", "member") })
            {
                var rule = new AttributeGenerationRule(SyncHistoryViewsTests.Attribute(attribute), attribute);
                var step = AdStep(groups, pair, ads, adt, type, groups.Steps.Count < 2 ? SyncSettingsFactory.CreateProvisionSyncSettings()
                    : deprovisioning ? SyncSettingsFactory.CreateDeprovisionSyncSettings() : SyncSettingsFactory.CreateUpdateSyncSettings(), rule);
                if (groups.Steps.Count == 2)
                {
                    // the update copies the members, writes the group's name to its members' description (nested
                    // operations), and the new group's name and manager back to G (back-sync)
                    var membersOf = ObjectRule.CreateReferencedObjectRule();
                    (membersOf.AsReferencedObjectRule.ReferenceAttribute, membersOf.AsReferencedObjectRule.ReferencedObjectType) = ("member", "user");
                    var rules = deprovisioning ? step.StepSyncSettings.AsDeprovisionSyncSettings.DeprovisionRules : step.StepSyncSettings.AsUpdateSyncSettings.UpdateRules;
                    rules.Add(rule);
                    rules.Add(new AttributeGenerationRule(SyncHistoryViewsTests.Attribute("cn"), membersOf, "description"));
                    if (deprovisioning)
                        (step.StepSyncSettings.AsDeprovisionSyncSettings.Criteria, step.StepSyncSettings.AsDeprovisionSyncSettings.Action) = (DeprovisionCriteria.MeetsConditions, DeprovisionAction.Modify);
                    else
                    {
                        rules.Add(new AttributeGenerationRule(SyncHistoryViewsTests.Attribute("cn"), "description") { IsReverseSyncRule = true });
                        rules.Add(new AttributeGenerationRule(SyncHistoryViewsTests.Attribute("managedBy"), "managedBy") { IsReverseSyncRule = true });
                    }
                }
                groups.Steps.Add(step);
            }
            ServerCalls.Qc(server, c => { c.SaveConnection(ads); c.SaveConnection(adt); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(groups); return 0; });
            Func<string[]> members = () => ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"cn=G," + dst + "\" member").Split('\n')
                .Where(l => l.StartsWith("member: ")).Select(l => l.Substring(8).ToLowerInvariant()).OrderBy(v => v).ToArray();
            Func<string[]> descriptions = () => ServerRunsTests.Ldap("ldapsearch", "-LLL -b \"" + dst + "\" (objectClass=user) description").Split('\n')
                .Where(l => l.StartsWith("description: ")).Select(l => l.Substring(13)).ToArray();
            Func<string[]> backSynced = () => ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"cn=G," + src + "\" description managedBy").Split('\n')
                .Where(l => l.StartsWith("description: ") || l.StartsWith("managedBy: ")).OrderBy(l => l, StringComparer.Ordinal).ToArray();
            try
            {
                Run(groups, 0);
                Run(groups, 1);
                ServerRunsTests.Ldap("ldapmodify", "", AsADomainControllerMadeThem(dst));
                ServerRunsTests.Ldap("ldapmodify", "", "dn: cn=G," + src + "\nchangetype: modify\nadd: member\nmember: " + u2 + "\n\n");
                var update = Run(groups, 2).Single();
                Assert.Equal(new[] { "cn=u1," + dst, "cn=u2," + dst }.Select(v => v.ToLowerInvariant()), members());
                Assert.Equal(new[] { "G" }, descriptions());
                Assert.Equal(deprovisioning ? new string[0] : new[] { "description: G", "managedBy: " + u1 }, backSynced());
                Assert.Equal(deprovisioning ? new string[0] : new[] { u1 }, ServerCalls.Channel<IQcSyncHistory, string[]>("QcSyncHistory", c =>
                    c.GetReferenceOperationValues(c.CreateBackSyncReferenceOperationValuesChannel(update.Operation.InternalOperation, "managedBy", new PropertyFilter[0]), 10).Select(v => v.ValueSystemEntry.Path).ToArray()), StringComparer.OrdinalIgnoreCase);
                var request = update.Operation.InternalOperation.OperationRequest;
                var cookie = (deprovisioning ? request.AsDeprovisionRequest().NestedOperations : request.AsUpdateRequest().NestedOperations).Single().Cookie;
                Assert.Equal(1, ServerCalls.Channel<IQcSyncHistory, int>("QcSyncHistory", c => c.GetNestedOperationValues(c.CreateNestedOperationValuesChannel(update.Operation.InternalOperation, cookie, new OperationPropertyFilter[0]), 10).Count()));

                Rollback(update);
                Assert.Equal(new[] { ("cn=u1," + dst).ToLowerInvariant() }, members());
                Assert.Empty(descriptions());
                Assert.Empty(backSynced());
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeleteWorkflow(groups.Id); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(ads.Id); c.DeleteConnection(adt.Id); return 0; });
            }
        }

        /// <summary>
        /// Between an AD connection and one that tells its objects by cn (unique-id attributes of its own): the users U1
        /// and U2 and the group G are provisioned, the new group's manager is U1's object; G's manager becomes U2 and one
        /// object (G) through an update step replaces the new group's manager: the operation records the manager it
        /// replaced, and its rollback gives the group that manager back.
        /// </summary>
        [Fact]
        public void AManagerReplacedThroughOneObjectIsRolledBackToTheManagerItHad()
        {
            string src = "ou=src," + ou, dst = "ou=dst," + ou, u1 = "cn=U1," + src, u2 = "cn=U2," + src;
            ServerRunsTests.Ldap("ldapadd", "", SyncHistoryViewsTests.AdUsersAndGroup("cn=G," + src, new[] { u1, u2 }, u1));
            Connection ads = SyncHistoryViewsTests.AdConnection(server, src), adt = SyncHistoryViewsTests.AdConnection(server, dst);
            adt.UniqueIdAttributes.Clear();
            adt.UniqueIdAttributes.Add("cn");
            var pair = new LinkedConnectionsPair(ads.Id, adt.Id);
            var groups = new Workflow { Name = "rollback manager " + ou };
            foreach (var (type, attribute) in new[] { ("user", "sn"), ("group", "member"), ("group", "managedBy") })
            {
                var rule = new AttributeGenerationRule(SyncHistoryViewsTests.Attribute(attribute), attribute);
                var step = AdStep(groups, pair, ads, adt, type, groups.Steps.Count == 2 ? SyncSettingsFactory.CreateUpdateSyncSettings() : SyncSettingsFactory.CreateProvisionSyncSettings(), rule);
                if (groups.Steps.Count == 2)
                    step.StepSyncSettings.AsUpdateSyncSettings.UpdateRules.Add(rule);
                groups.Steps.Add(step);
            }
            ServerCalls.Qc(server, c => { c.SaveConnection(ads); c.SaveConnection(adt); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(groups); return 0; });
            Func<string> manager = () => ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"cn=G," + dst + "\" managedBy").Split('\n')
                .Where(l => l.StartsWith("managedBy: ")).Select(l => l.Substring(11).ToLowerInvariant()).SingleOrDefault();
            try
            {
                Run(groups, 0);
                Run(groups, 1);
                ServerRunsTests.Ldap("ldapmodify", "", AsADomainControllerMadeThem(dst)
                    + "dn: cn=G," + src + "\nchangetype: modify\nadd: managedBy\nmanagedBy: " + u2 + "\n\n");
                ServerCalls.Qc(server, c => c.RunWorkflowStepWithObject(groups.Id, groups.Steps[2].Id, new SystemEntry { Path = "cn=G," + src, ObjectType = "group" }));
                Assert.Equal(("cn=U2," + dst).ToLowerInvariant(), manager());

                var update = RunningServer.Call(() => server.Clients.GetQCSyncHistoryManager().GetOperationResults(new QcOperationResultsFilter { TargetConnectionId = adt.Id })
                    .Single(r => r.Operation.Type == QcOperationType.Update));
                Assert.Equal("cn=U1," + dst, ServerCalls.Channel<IQcSyncHistory, string>("QcSyncHistory", c =>
                    c.GetReferenceOperationValues(c.CreateReferenceOperationValuesChannel(update.Operation.InternalOperation, "managedBy", new PropertyFilter[0]), 10).Single().ReplacedValueSystemEntry?.Path), StringComparer.OrdinalIgnoreCase);
                Rollback(update);
                Assert.Equal(("cn=U1," + dst).ToLowerInvariant(), manager());
            }
            finally
            {
                ServerCalls.Qc(server, c => { c.DeleteWorkflow(groups.Id); c.DeleteLinkedConnectionsPair(pair.Id); c.DeleteConnection(ads.Id); c.DeleteConnection(adt.Id); return 0; });
            }
        }

        [Fact]
        public void ADeprovisioningThatDeletedTheObjectIsNotRolledBack()
        {
            Run(0);
            ServerRunsTests.Ldap("ldapdelete", "cn=Alpha,ou=src," + ou);
            var deleted = Run(2);

            var fault = ServerCalls.Fault(() => Rollback(deleted));
            Assert.Equal("The operation contains an unsupported request type.", fault.Message);
        }
    }
}
