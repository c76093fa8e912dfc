using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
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
        private QcOperationResult Run(int step)
        {
            long runId = ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, new[] { workflow.Steps[step].Id }, true))).RunId;
            var history = server.Clients.GetQCSyncHistoryManager();
            return RunningServer.Call(() => history.GetWorkflowStepRunDetails(history.GetWorkflowStepRunSummaries(runId).Single()).GetSuccessOperations().Single());
        }

        private void Rollback(QcOperationResult operation) => RunningServer.Call(() => server.Clients.CreateRollbackManager().Rollback(operation));

        private string Description() => ServerRunsTests.Ldap("ldapsearch", "-LLL -s base -b \"cn=Alpha,ou=dst," + ou + "\" description")
            .Split('\n').FirstOrDefault(l => l.StartsWith("description: "))?.Substring(13);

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
