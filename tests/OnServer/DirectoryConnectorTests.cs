using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.CaptureAgentService;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.AdConnectors;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>
    /// The directory connectors installed beside the running server (028's bin/Debug/&lt;Folder&gt;/), listed by its
    /// connector enumeration and run by its ConnectorProxy service on a connection that the server holds, against slapd.
    /// </summary>
    [Collection(RunningServer.Name)]
    public class DirectoryConnectorTests : IDisposable
    {
        private const string Password = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";
        private readonly RunningServer server;
        private readonly string ou = "ou=srv" + Guid.NewGuid().ToString("N").Substring(0, 8) + "," + Ldap.Root;

        private readonly List<Guid> saved = new List<Guid>(), pairs = new List<Guid>();

        public DirectoryConnectorTests(RunningServer server) { this.server = server; }

        /// <summary>The server publishes a connection point for each directory connection: they go, with the points.</summary>
        public void Dispose()
        {
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) { pairs.ForEach(client.Client.DeleteLinkedConnectionsPair); saved.ForEach(client.Client.DeleteConnection); } });
            Ldap.Remove(ou);
            Ldap.Remove("cn=Torritix Software,cn=System," + Ldap.Root);
        }

        /// <summary>A connection of the connector, saved as the console saves it and read back from the server.</summary>
        private Connection Saved(string connectorId, string password = Ldap.Secret)
        {
            var connection = connectorId == "AdConnector"
                ? Ldap.Connection("bindOptions", "DomainController", "domainController", Ldap.Server, "user", Ldap.Admin, "password", password, "use-service-account", "false", "ssl-options", "None")
                : connectorId == "AdamConnector"
                ? Ldap.Connection("server", Ldap.Server, "port", "389", "user", Ldap.Admin, "password", password, "use-service-account", "false", "sign-encrypt-ldap", "false")
                : Ldap.Connection("server", Ldap.Server + ":389", "user", Ldap.Admin, "password", password, "use-service-account", "false");
            connection.Name = "h2 " + connectorId + " " + Guid.NewGuid().ToString("N");
            connection.ConnectorId = connectorId;
            connection.UniqueIdAttributes.Add("objectGUID");
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.SaveConnection(connection); });
            saved.Add(connection.Id);
            return RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connection.Id); });
        }

        /// <summary>One session of the server's ConnectorProxy service, connected with the saved connection.</summary>
        private T OnProxy<T>(string connectorId, Func<IConnectorProxy, T> work)
        {
            var connection = Saved(connectorId);
            return RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient())
                {
                    proxy.Client.Connect(connection);
                    return work(proxy.Client);
                }
            });
        }

        private static Request Wrap(RequestBase request) => new Request(request);

        private static SystemEntry CreateOu(IConnectorProxy proxy, string dn) =>
            proxy.CreateObject(Wrap(Ldap.Create("organizationalUnit", dn.Substring(dn.IndexOf(',') + 1), dn.Substring(3, dn.IndexOf(',') - 3))), new List<string>());

        [Fact]
        public void TheServerListsTheDirectoryConnectorsInstalledBesideIt()
        {
            var enumerated = RunningServer.Call(() =>
            {
                using (var client = CommunicationUtils.CreateConfiguredClient<IQcConnectorsEnumeratorService, QcConnectorsEnumeratorServiceClient>(
                    new QcCommunicationProvider(new QcServiceConnectionParameters("localhost", 8733)), (b, a) => new QcConnectorsEnumeratorServiceClient(b, a), "QcConnectorsEnumerator", "Torritix.QuickConnect.Server"))
                    return client.Client.EnumerateConnectors();
            });
            var listed = RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.EnumerateConnectors(); });

            foreach (var connectors in new[] { enumerated, listed })
            {
                var ad = connectors.Single(c => c.Id == "AdConnector");
                Assert.Equal("Torritix.QuickConnect.Connectors.AdConnector.ConnectorImpl", ad.ImplementationType);
                Assert.Contains(connectors, c => c.Id == "AdamConnector");
                Assert.Contains(connectors, c => c.Id == "ArsConnector");
            }
        }

        [Theory]
        [InlineData("AdConnector", "unable to connect to Active Directory:")]
        [InlineData("AdamConnector", "unable to get ADAM instance:")]
        [InlineData("ArsConnector", "Can't connect to the management service:")]
        public void ConnectionCheckLoadsTheConnectorFromItsFolderAndBindsOrFails(string connectorId, string failure)
        {
            Assert.True(OnProxy(connectorId, proxy => true));

            var wrong = Saved(connectorId, "wrong");
            var ex = Assert.ThrowsAny<Exception>(() => RunningServer.Call(() => { using (var proxy = server.Clients.CreateConnectorProxyClient()) proxy.Client.Connect(wrong); }));
            Assert.Contains(failure, ex.Message);
        }

        [Fact]
        public void SchemaReadListsClassesAndAttributes()
        {
            var schema = OnProxy("AdConnector", proxy => Tuple.Create(proxy.GetClasses(), proxy.GetAttributes("user")));

            Assert.Contains(schema.Item1, c => c.Name == "group");
            Assert.Contains(schema.Item2, a => a.Name == "userPrincipalName");
        }

        [Fact]
        public void ImportChannelPagesTheUsers()
        {
            var users = OnProxy("AdConnector", proxy =>
            {
                var cookie = proxy.CreateImportChannel("user", new List<string> { "sn" }, new List<ScopeEntry>(), null);
                var page = proxy.GetImportedObjects(cookie, 100);
                proxy.DisposeChannel(cookie);
                return page;
            });

            Assert.Equal(new[] { "Doe", "Smith" }, users.Where(u => u.Path.EndsWith("ou=People," + Ldap.Root)).Select(u => u.Attributes["sn"].GetStringValue()).OrderBy(s => s));
        }

        [Fact]
        public void CreateModifyRenameMoveAndDeleteAGroup()
        {
            var paths = OnProxy("AdConnector", proxy =>
            {
                CreateOu(proxy, ou);
                CreateOu(proxy, "ou=sub," + ou);
                var group = proxy.CreateObject(Wrap(Ldap.Create("group", ou, "Team", new QcAttribute("description", "team"))), new List<string>());
                var update = new UpdateRequest();
                update.Attributes.Add(new QcAttributeModification("description", QcAttributeType.String, new[] { "team2" }, QcAttributeOperation.Replace));
                var modified = proxy.ModifyObject(group, Wrap(update), new List<string> { "description" });
                var renamed = proxy.RenameObject(modified, Wrap(new UpdateRequest { Name = "Team B" }), new List<string>());
                var moved = proxy.MoveObject(renamed, Wrap(new UpdateRequest { ParentPath = "ou=sub," + ou }), new List<string>());
                proxy.DeleteObject(moved);
                return new[] { modified.Attributes["description"].GetStringValue(), renamed.Path, moved.Path };
            });

            Assert.Equal(new[] { "team2", "cn=Team B," + ou, "cn=Team B,ou=sub," + ou }, paths, StringComparer.OrdinalIgnoreCase);
            Assert.False(Ldap.Exists(paths[2]));
        }

        [Theory]
        [InlineData("AdConnector", Password)]
        [InlineData("ArsConnector", "edsaPassword")]
        public void PasswordSetOnCreateAndByModifyLetsTheUserBind(string connectorId, string password)
        {
            var user = OnProxy(connectorId, proxy =>
            {
                CreateOu(proxy, ou);
                var created = proxy.CreateObject(Wrap(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee"), new QcAttribute(password, "first-1"))), new List<string>());
                Assert.True(Ldap.CanBind(created.Path, "first-1"));
                var update = new UpdateRequest();
                update.Attributes.Add(new QcAttributeModification(password, QcAttributeType.String, new[] { "second-2" }, QcAttributeOperation.Replace));
                return proxy.ModifyObject(created, Wrap(update), new List<string>());
            });

            Assert.True(Ldap.CanBind(user.Path, "second-2"));
            Assert.False(Ldap.CanBind(user.Path, "first-1"));
        }

        [Fact]
        public void AMappingRunImportsTheManagementServiceUsersOfTheScopeContainerPickedByPath()
        {
            // entries written by another tool than the connector: no distinguishedName attribute
            Ldap.Add("dn: " + ou + "\nobjectClass: organizationalUnit\nou: " + ou.Substring(3, ou.IndexOf(',') - 3) + "\n\ndn: cn=Scoped," + ou +
                     "\nobjectClass: user\nobjectClass: adObject\ncn: Scoped\nsn: Scoped\nobjectCategory: person\nobjectSid:: AQUAAAAAAAUVAAAAAQAAAAIAAAADAAAAUwQAAA==\n");
            Connection ars = Saved("ArsConnector"), ad = Saved("AdConnector");
            // the container as the console keeps it in the connection's scope: found by its path, stored by its id
            ars.Scope.Add(new ScopeNode(new ContainerNode(RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient()) { proxy.Client.Connect(ars); return proxy.Client.LookupContainerByPath(ou).Id; }
            }))));
            var pair = new LinkedConnectionsPair(ars.Id, ad.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(ars.Id, ad.Id, "user", "user", out _);
            var condition = types.CreateNewMappingCondition();
            condition.ValueRule[ars.Id] = condition.ValueRule[ad.Id] = ValueGenerationRuleFactory.CreateAttributeValueRule();
            condition.ValueRule[ars.Id].AsAttributeValueRule.SourceAttributeName = condition.ValueRule[ad.Id].AsAttributeValueRule.SourceAttributeName = "sn";
            types.MappingRules.Add(types.CreateNewMappingRule());
            types.MappingRules.Last().Add(condition);
            pairs.Add(pair.Id);

            long run = RunningServer.Call(() =>
            {
                using (var client = server.Clients.CreateQcServiceClient()) { client.Client.SaveConnection(ars); client.Client.SaveLinkedConnectionsPair(pair); return client.Client.StartMappingRun(pair.Id, types.Id, true); }
            });
            ServerCalls.MappingFinished(server, run);
            var imported = RunningServer.Call(() => { using (var cache = server.Clients.CreateQcConnectionCacheClient()) { cache.Client.Open(ars.Id); return cache.Client.GetObjects("user", new QcEntryFilter(), 100); } });

            Assert.Equal(new[] { "cn=Scoped," + ou }, imported.Select(u => u.Path), StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void ACapturedPasswordReachesThePasswordServiceOfTheRunningServer()
        {
            // the connection point of a directory connection that the server holds, naming the server's password service
            var point = new ConnectionPointDescription
            {
                ConnectionId = Saved("AdConnector").Id, LastUpdated = DateTime.UtcNow, ReplicationGroupId = Guid.NewGuid(),
                ServiceURL = "net.tcp://localhost:8733/Torritix.QuickConnect.Server/QcPasswordService"
            };
            var configured = CaptureAgentService.Managers.ConfigurationManager;
            CaptureAgentService.Managers.ConfigurationManager = new CaptureAgentService.ConfigurationManager { ConnectionPoints = new List<IConnectionPointDescription> { point } };
            try
            {
                // the agent as it runs, with its own client of the password service
                Assert.Equal(1, RunningServer.Call(() => new PasswordEventProcessor().ProcessPassword(DateTime.UtcNow, Guid.NewGuid(), "user", "New-pass1")));
            }
            finally
            {
                CaptureAgentService.Managers.ConfigurationManager = configured;
            }
        }

        /// <summary>
        /// A workflow step with delta import from an AD connection scoped to a container of two users: the first run
        /// imports both; then one changes with a USN (stamped by stubs/ldap/usn.sh, as a domain controller does) and the
        /// other without: the second run reads only the first again, and keeps the other as the first run read it.
        /// </summary>
        [Fact]
        public void AStepWithDeltaImportReadsOnlyTheUserChangedSinceTheLastRun()
        {
            string dst = "ou=dst," + ou, a = "cn=Delta A," + ou, b = "cn=Delta B," + ou;
            ServerRunsTests.Ldap("ldapadd", "", "dn: " + ou + "\nobjectClass: organizationalUnit\nou: " + ou.Substring(3, ou.IndexOf(',') - 3) + "\n\ndn: " + dst + "\nobjectClass: organizationalUnit\nou: dst\n\n"
                + string.Concat(new[] { a, b }.Select(dn => "dn: " + dn + "\nobjectClass: user\nobjectClass: adObject\ncn: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\nsn: S\nobjectCategory: person\nobjectSid:: AQUAAAAAAAUVAAAAAQAAAAIAAAADAAAAUwQAAA==\n\n")));
            var ad = Saved("AdConnector");
            ad.Scope.Add(new ScopeNode(new ContainerNode(RunningServer.Call(() =>
            {
                using (var proxy = server.Clients.CreateConnectorProxyClient()) { proxy.Client.Connect(ad); return proxy.Client.LookupContainerByPath(ou).Id; }
            }))));
            var target = ServerRunsTests.Directory("delta target " + ou, dst);
            var pair = new LinkedConnectionsPair(ad.Id, target.Id);
            var types = pair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(ad.Id, target.Id, "user", "organizationalRole", out _);
            var step = new WorkflowStep
            {
                Name = "delta", SourceConnectionId = ad.Id, TargetConnectionId = target.Id, SourceObjectType = "user", TargetObjectType = "organizationalRole",
                LinkedConnectionsPairId = pair.Id, LinkedObjectTypesPairId = types.Id, StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings(),
            };
            step.SourceDeltaImportOptions.UseDeltaImport = true;
            var name = ValueGenerationRuleFactory.CreateAttributeValueRule();
            name.AsAttributeValueRule.SourceAttributeName = "cn";
            step.StepSyncSettings.AsProvisionSyncSettings.TargetContainer = new ContainerRule(new ContainerNode(dst));
            step.StepSyncSettings.AsProvisionSyncSettings.NameGenerationRules.Add(name);
            var sn = ValueGenerationRuleFactory.CreateAttributeValueRule();
            sn.AsAttributeValueRule.SourceAttributeName = "sn";
            step.StepSyncSettings.AsProvisionSyncSettings.InitialPopulationRules.Add(new AttributeGenerationRule(sn, "description"));
            var workflow = new Workflow { Name = "delta " + ou };
            workflow.Steps.Add(step);
            saved.Add(target.Id);
            pairs.Add(pair.Id);
            ServerCalls.Qc(server, c => { c.SaveConnection(ad); c.SaveConnection(target); c.SaveLinkedConnectionsPair(pair); c.SaveWorkflow(workflow); return 0; });
            Func<string[]> run = () =>
            {
                long id = ServerCalls.Finished(server, ServerCalls.Qc(server, c => c.StartWorkflowRun(workflow.Id, null, true))).RunId;
                var history = server.Clients.GetQCSyncHistoryManager();
                var stepRun = RunningServer.Call(() => history.GetWorkflowStepRunSummaries(id).Single());
                return RunningServer.Call(() => history.GetWorkflowStepRunDetails(stepRun).GetSourceProcessedObjects().Select(e => e.Path).OrderBy(p => p).ToArray());
            };
            try
            {
                Ldap.Usn(a, b);
                Assert.Equal(new[] { a, b }, run(), StringComparer.OrdinalIgnoreCase);
                ServerRunsTests.Ldap("ldapmodify", "", "dn: " + a + "\nchangetype: modify\nreplace: sn\nsn: S2\n\ndn: " + b + "\nchangetype: modify\nreplace: sn\nsn: S3\n\n");
                Ldap.Usn(a);
                run();

                var loaded = RunningServer.Call(() => { using (var cache = server.Clients.CreateQcConnectionCacheClient()) { cache.Client.Open(ad.Id); return cache.Client.GetObjects("user", null, 10); } });
                Assert.Equal(new[] { "S2", "S" }, loaded.OrderBy(e => e.Path).Select(e => e.Attributes["sn"].GetStringValue()));
            }
            finally
            {
                Ldap.Usn("--off");
                ServerCalls.Qc(server, c => { c.DeleteWorkflow(workflow.Id); return 0; });
            }
        }
    }
}
