using System;
using System.Linq;
using PowerShellStandIn;
using Torritix.QuickConnect.Connectors.LyncConnector;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ExchangeLync
{
    /// <summary>
    /// The Lync connector as the server drives it: loaded from its ConnectorConfig.xml, connected
    /// with the parameters of a connection, its jobs answered by the stand-in shell of stubs/PowerShell.
    /// </summary>
    [Collection("PowerShell stand-in")]
    public class LyncConnectorTests
    {
        const string Host = "lync01.example.test";
        readonly Shell shell;
        readonly Guid annGuid = Guid.NewGuid();

        public LyncConnectorTests()
        {
            Shell.Reset();
            shell = Shell.Server(Host);
            shell.NounPrefix = "Cs";
            shell.MoveTargets["CsUser"] = "RegistrarPool";
            shell.Add("CsManagementStoreReplicationStatus", "ReplicaFqdn", Host, "ProductVersion", "5.0.8308.0");
            shell.Add("CsPool", "Identity", "pool01.example.test");
            shell.Add("CsSipDomain", "Identity", "example.test");
            shell.Add("CsConferencingPolicy", "Identity", "Tag:Standard", "Description", "Standard meetings");
            shell.Add("CsAdUser", "Identity", "ann", "DisplayName", "Ann Lee", "Guid", annGuid);
            var bob = shell.Add("CsAdUser", "Identity", "bob", "DisplayName", "Bob Ray", "Guid", Guid.NewGuid(), "SipAddress", "sip:bob@example.test",
                "RegistrarPool", "pool01.example.test", "Enabled", true, "ConferencingPolicy", "Tag:Standard");
            bob.Kinds.Add("CsUser");
        }

        static Connection ServerConnection(string host)
        {
            var connection = new Connection { Name = "Lync", ConnectorId = "LyncConnector" };
            connection.ConnectionParameters.Add("ServiceAPIUrl", host);
            connection.ConnectionParameters.Add("AdministratorLogin", "EXAMPLE\\admin");
            connection.ConnectionParameters.Add("AdministratorPassword", "secret", true);
            return connection;
        }

        static IConnect Connected(string host = Host)
        {
            var connector = ConnectorConfigs.Load("014_TorritixQuickConnect/src/Connectors/LyncConnector/ConnectorConfig.xml");
            connector.Connect(ServerConnection(host).ConnectionParameters);
            return connector;
        }

        static ImportContext Import(string objectType, params string[] names)
        {
            var context = new ImportContext { ObjectType = objectType };
            foreach (var n in names) context.AttributesToLoad.Add(n);
            return context;
        }

        static QcAttributeNameCollection Names(params string[] names)
        {
            var c = new QcAttributeNameCollection();
            foreach (var n in names) c.Add(n);
            return c;
        }

        [Fact]
        public void ConnectionCheck_OpensTheRemoteShellAndReadsTheServerVersion()
        {
            var connector = Connected();

            Assert.True(connector.IsConnected());
            Assert.Contains(shell.Received, c => c.Name == "Get-CsManagementStoreReplicationStatus" && (string)c["ReplicaFqdn"] == Host);
            Assert.ThrowsAny<Exception>(() => Connected("nowhere.example.test"));
        }

        [Fact]
        public void Schema_ListsUsersPoliciesAndSettingsOfTheServerVersion()
        {
            var schema = (ISchema)Connected();

            var classes = schema.GetClasses().Select(c => c.Name).ToList();
            Assert.Contains("User", classes);
            Assert.Contains("PersistentChatPolicy", classes);
            var attributes = schema.GetAttributes("User").ToList();
            Assert.Equal(QcAttributeType.ObjectReference, attributes.Single(a => a.Name == "ConferencingPolicy").Type);
            Assert.Contains(attributes, a => a.Name == "DomainController");
        }

        [Fact]
        public void Import_ReadsEnabledUsersWithTheirPolicies()
        {
            var connector = (IImport)Connected();

            var users = connector.Import(Import("User", "SipAddress", "Enabled", "ConferencingPolicy", "VoicePolicy")).ToList();

            var bob = Assert.Single(users);
            Assert.Equal("Bob Ray", bob.Name);
            Assert.Equal("sip:bob@example.test", bob.Attributes["SipAddress"].GetStringValue());
            Assert.True(bob.Attributes["Enabled"].GetBooleanValue());
            Assert.Equal("Tag:Standard", bob.Attributes["ConferencingPolicy"].GetStringValue());
            Assert.Equal(LyncConnection.DefaultPolicy, bob.Attributes["VoicePolicy"].GetStringValue());
        }

        [Fact]
        public void Import_ReadsAUserWithoutDisplayName()
        {
            shell.Add("CsAdUser", "Identity", "carl", "Guid", Guid.NewGuid(), "SipAddress", "sip:carl@example.test", "Enabled", true).Kinds.Add("CsUser");

            var users = ((IImport)Connected()).Import(Import("User", "SipAddress")).ToList();

            Assert.Null(users.Single(u => u.Attributes["SipAddress"].GetStringValue() == "sip:carl@example.test").Name);
            Assert.Equal(2, users.Count);
        }

        [Fact]
        public void CreateModifyDelete_EnableSetGrantMoveAndDisableTheUser()
        {
            var connector = Connected();
            var export = (IExport)connector;
            var create = Requests.Create("User", new QcAttribute("Identity", "ann"), new QcAttribute("DomainController", "dc01.example.test"),
                new QcAttribute("SipAddress", "sip:ann@example.test"), new QcAttribute("RegistrarPool", "pool01.example.test"),
                new QcAttribute("EnterpriseVoiceEnabled", true), new QcAttribute("ConferencingPolicy", "Standard"));

            var created = export.Create(create, Names("Identity", "SipAddress", "ConferencingPolicy"));

            Assert.Equal(annGuid.ToString(), created.Attributes["Identity"].GetStringValue());
            var ann = shell.Find("CsUser", "ann");
            Assert.Equal(true, ann["EnterpriseVoiceEnabled"]);
            Assert.Equal("Tag:Standard", ann["ConferencingPolicy"]);
            Assert.Equal("dc01.example.test", shell.Received.First(c => c.Name == "Enable-CsUser")["DomainController"]);

            var target = new SystemEntry { ObjectType = "User" };
            target.Attributes.Add(new QcAttribute("Identity", "ann"));
            target.Attributes.Add(new QcAttribute("DomainController", "dc01.example.test"));
            var modify = Requests.Modify(new QcAttributeModification("RegistrarPool", QcAttributeType.String, new[] { "pool02.example.test" }, QcAttributeOperation.Replace),
                new QcAttributeModification("ConferencingPolicy", QcAttributeType.String, new[] { LyncConnection.DefaultPolicy }, QcAttributeOperation.Replace));
            export.Modify(target, modify, Names("Identity"));

            Assert.Equal("pool02.example.test", ann["RegistrarPool"]);
            Assert.Null(ann["ConferencingPolicy"]);
            Assert.Equal(false, shell.Received.Single(c => c.Name == "Move-CsUser")["Confirm"]);

            export.Delete(target);

            Assert.Null(shell.Find("CsUser", "ann"));
            Assert.NotNull(shell.Find("CsAdUser", "ann"));
        }

        [Theory]
        [InlineData("Identity", "ann")]
        [InlineData("DistinguishedName", "CN=Ann,DC=example,DC=test")]
        [InlineData("SipAddress", "sip:ann@example.test")]
        [InlineData("DisplayName", "Ann Lee")]
        public void UserIdentity_FollowsTheAttributeOrder(string attribute, string value)
        {
            var connection = new LyncConnection(ServerConnection(Host).ConnectionParameters);
            var attributes = new QcAttributeCollection();
            attributes.Add(new QcAttribute(attribute, value));
            attributes.Add(new QcAttribute("Other", "x"));

            Assert.Equal(value, connection.GetUserIdentity(attributes));
            // A new user is never named by its SIP address.
            Assert.Equal(attribute == "SipAddress" ? null : value, connection.GetUserIdentity(attributes, true));
        }

        [Fact]
        public void Create_WithoutSipAddressSendsNothing()
        {
            var export = (IExport)Connected();
            var before = shell.Received.Count;

            Assert.ThrowsAny<Exception>(() => export.Create(Requests.Create("User", new QcAttribute("Identity", "ann"), new QcAttribute("RegistrarPool", "pool01.example.test")), Names("Identity")));
            Assert.Equal(before, shell.Received.Count);
        }

        [Fact]
        public void PolicyMembers_AreReadByFilterAndWrittenByGrant()
        {
            var references = (IObjectReferenceAttributesSupport)Connected();
            var policy = ((IImport)references).Import(Import("ConferencingPolicy", "Identity", "ObjectClass")).Single();
            Assert.Equal("Standard", policy.Name);

            var members = references.GetObjectReferenceAttributeValues(policy, "Members", Names("Identity")).ToList();
            Assert.Single(members);

            references.UpdateObjectReferenceAttributeValues(policy, "Members", QcAttributeOperation.Delete, members);
            Assert.Empty(references.GetObjectReferenceAttributeValues(policy, "Members", Names("Identity")));
        }
    }
}
