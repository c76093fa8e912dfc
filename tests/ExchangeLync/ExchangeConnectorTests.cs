using System;
using System.Linq;
using PowerShellStandIn;
using Torritix.QuickConnect.Connectors.ExchangeConnector;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;
using P = Torritix.QuickConnect.Connectors.ExchangeConnectorUI.ExConnectionInfoHelper.ConnectorParameterNames;

namespace Torritix.QuickConnect.Tests.ExchangeLync
{
    /// <summary>
    /// The Exchange connector as the server drives it, against the stand-in shell of an Exchange
    /// 2010 server (stubs/PowerShell).
    /// </summary>
    [Collection("PowerShell stand-in")]
    public class ExchangeConnectorTests
    {
        const string Host = "exch01.example.test";
        readonly Shell shell;
        readonly Guid annGuid = Guid.NewGuid(), bobGuid = Guid.NewGuid();

        public ExchangeConnectorTests()
        {
            Shell.Reset();
            shell = Shell.Server(Host);
            shell.Add("ExchangeServer", "Identity", "EXCH01", "Fqdn", Host, "AdminDisplayVersion", "Version 14.3 (Build 123.4)", "Domain", "example.test");
            shell.Add("ADServerSettings", "DefaultGlobalCatalog", "nowhere.example.test", "DefaultConfigurationDomainController", "localhost", "DefaultPreferredDomainControllers", new System.Collections.ArrayList());
            shell.Add("User", "Identity", "example.test/Users/Ann Lee", "Name", "Ann Lee", "SamAccountName", "ann", "Guid", annGuid);
            var bob = shell.Add("User", "Identity", "example.test/Users/Bob Ray", "Name", "Bob Ray", "SamAccountName", "bob", "Guid", bobGuid,
                "Alias", "bob", "DisplayName", "Bob Ray", "PrimarySmtpAddress", "bob@example.test", "EmailAddresses", new[] { "SMTP:bob@example.test", "smtp:rb@example.test" },
                "ProhibitSendQuota", "2 GB (2,147,483,648 bytes)", "Database", "DB01");
            bob.Kinds.Add("Mailbox");
            shell.ListProperties.Add("AccessRights");
            shell.Defaults["MailboxPermission"] = new System.Collections.Generic.Dictionary<string, object> { { "Deny", false }, { "IsInherited", false } };
            shell.Add("MailboxPermission", "Identity", bobGuid.ToString(), "User", "EXAMPLE\\carol", "AccessRights", new System.Collections.Generic.List<string> { "FullAccess" }, "Deny", false, "IsInherited", false);
            shell.Add("DistributionGroup", "Identity", "example.test/Users/Sales", "Name", "Sales", "Alias", "sales", "Guid", Guid.NewGuid(), "Members", new[] { "bob" });
        }

        static Connection ServerConnection(ExchangeVersion version)
        {
            var connection = new Connection { Name = "Exchange", ConnectorId = "ExchangeConnector" };
            connection.ConnectionParameters.Add(P.ServerName, Host);
            connection.ConnectionParameters.Add(P.AutoSelectServer, "false");
            connection.ConnectionParameters.Add(P.UseServiceAccount, "true");
            connection.ConnectionParameters.Add(P.AuthenticationType, Authentication.Basic.ToString());
            connection.ConnectionParameters.Add(P.ExchangeVersion, version.ToString());
            return connection;
        }

        static IConnect NewConnector()
        {
            return ConnectorConfigs.Load("012_TorritixQuickConnectConnectors/src/ExchangeConnector/ConnectorConfig.xml");
        }

        static Connector Connected()
        {
            var connector = (Connector)NewConnector();
            connector.Connect(ServerConnection(ExchangeVersion.Exchange_2010).ConnectionParameters);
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

        static SystemEntry Entry(string objectType, Guid id)
        {
            var entry = new SystemEntry { ObjectType = objectType };
            entry.Attributes.Add(new QcAttribute("ObjectID", id.ToString()));
            return entry;
        }

        [Fact]
        public void ConnectionCheck_FindsTheServerOfTheChosenVersion()
        {
            var connector = NewConnector();
            connector.Connect(ServerConnection(ExchangeVersion.Exchange_2010).ConnectionParameters);

            var lookup = shell.Received.First(c => c.Name == "Get-ExchangeServer");
            Assert.Equal(Host, lookup["Identity"]);
            Assert.Contains(shell.Received, c => c.Name == "Get-ADServerSettings");
            Assert.True(connector.IsConnected());

            var wrongVersion = Assert.ThrowsAny<Exception>(() => NewConnector().Connect(ServerConnection(ExchangeVersion.Exchange_2013).ConnectionParameters));
            Assert.Contains("version", wrongVersion.Message);
        }

        [Theory]
        [InlineData("localhost", true)]
        [InlineData("nowhere.example.test", false)]
        public void ConnectionCheck_AsksTheDomainControllerOfTheConnection(string domainController, bool connects)
        {
            var connection = ServerConnection(ExchangeVersion.Exchange_2010);
            connection.ConnectionParameters.Add(P.UseDefaultDomainController, "false");
            connection.ConnectionParameters.Add(P.DomainController, domainController);
            var connector = NewConnector();

            var error = Record.Exception(() => connector.Connect(connection.ConnectionParameters));

            Assert.Equal(connects, error == null);
            Assert.Equal(connects, connector.IsConnected());
        }

        [Fact]
        public void Schema_ListsTheClassesOfTheServerVersion()
        {
            var schema = (ISchema)Connected();

            var classes = schema.GetClasses().Select(c => c.Name).ToList();
            Assert.Contains("Mailbox", classes);
            Assert.Contains("PublicFolderDatabase", classes);
            Assert.DoesNotContain("StorageGroup", classes);
            var members = schema.GetAttributes("DistributionGroup").Single(a => a.Name == "Members");
            Assert.True(members.IsObjectReference);
            Assert.False(members.IsSingleValued);
        }

        [Fact]
        public void Import_ReadsMailboxesWithTheirConvertedValues()
        {
            var connector = Connected();

            var mailbox = connector.Import(Import("Mailbox", "ObjectID", "Alias", "EmailAddresses", "ProhibitSendQuota")).Single();

            Assert.Equal("Bob Ray", mailbox.Name);
            Assert.Equal(bobGuid, mailbox.Attributes["ObjectID"].GetGuidValue());
            Assert.Equal("bob", mailbox.Attributes["Alias"].GetStringValue());
            Assert.Equal(2, mailbox.Attributes["EmailAddresses"].Values.Count);
            Assert.Equal("2147483648", mailbox.Attributes["ProhibitSendQuota"].GetStringValue());
            var get = shell.Received.First(c => c.Name == "Get-Mailbox");
            Assert.Equal("Unlimited", get["ResultSize"]);
            Assert.Equal("localhost", get["DomainController"]);
        }

        [Fact]
        public void CreateModifyDelete_MailEnableSetAndDisableTheMailbox()
        {
            var connector = Connected();
            var create = Requests.Create("Mailbox", new QcAttribute("Identity", "ann"), new QcAttribute("Alias", "ann"),
                new QcAttribute("Database", "DB01"), new QcAttribute("CustomAttribute1", "Sales"));

            var created = connector.Create(create, Names("ObjectID", "Alias", "CustomAttribute1"));

            Assert.Equal(annGuid, created.Attributes["ObjectID"].GetGuidValue());
            Assert.Equal("Sales", created.Attributes["CustomAttribute1"].GetStringValue());
            var enable = shell.Received.Single(c => c.Name == "Enable-Mailbox");
            Assert.Equal(new[] { "DomainController", "Identity", "Alias", "Database", "Confirm", "ManagedFolderMailboxPolicyAllowed", "Force" }, enable.Parameters.Keys.ToArray());
            var postCreate = shell.Received.Single(c => c.Name == "Set-Mailbox");
            Assert.Equal(annGuid.ToString(), postCreate["Identity"]);
            Assert.False(postCreate.Has("Alias"));

            var modify = Requests.Modify(new QcAttributeModification("DisplayName", QcAttributeType.String, new[] { "Ann Lee-Ray" }, QcAttributeOperation.Replace));
            var modified = connector.Modify(created, modify, Names("DisplayName"));

            Assert.Equal("Ann Lee-Ray", modified.Attributes["DisplayName"].GetStringValue());

            connector.Delete(Entry("Mailbox", annGuid));

            Assert.Null(shell.Find("Mailbox", "ann"));
            Assert.NotNull(shell.Find("User", "ann"));
            Assert.Equal(false, shell.Received.Single(c => c.Name == "Disable-Mailbox")["Confirm"]);
        }

        [Fact]
        public void Create_RejectsAnAttributeNoCmdletTakes()
        {
            var connector = Connected();
            var before = shell.Received.Count;

            Assert.ThrowsAny<Exception>(() => connector.Create(Requests.Create("Mailbox", new QcAttribute("Identity", "ann"), new QcAttribute("WhenCreated", "2020-01-01")), Names("ObjectID")));
            Assert.Equal(before, shell.Received.Count);
        }

        [Fact]
        public void MailboxPermissions_AreReadAndWrittenThroughThePermissionCmdlets()
        {
            var connector = Connected();
            var modify = Requests.Modify(new QcAttributeModification("FullAccessUsers", QcAttributeType.String, new[] { "EXAMPLE\\dave" }, QcAttributeOperation.Add),
                new QcAttributeModification("FullAccessDenyUsers", QcAttributeType.String, new[] { "EXAMPLE\\erin" }, QcAttributeOperation.Add));

            var modified = connector.Modify(Entry("Mailbox", bobGuid), modify, Names("FullAccessUsers", "FullAccessDenyUsers"));

            Assert.Equal(new[] { "EXAMPLE\\carol", "EXAMPLE\\dave" }, modified.Attributes["FullAccessUsers"].Values.Cast<object>().Select(v => v.ToString()));
            Assert.Equal(new[] { "EXAMPLE\\erin" }, modified.Attributes["FullAccessDenyUsers"].Values.Cast<object>().Select(v => v.ToString()));
            Assert.Equal(true, shell.Received.Single(c => c.Name == "Add-MailboxPermission" && (string)c["User"] == "EXAMPLE\\erin")["Deny"]);

            var remove = Requests.Modify(new QcAttributeModification("FullAccessUsers", QcAttributeType.String, new[] { "EXAMPLE\\carol" }, QcAttributeOperation.Delete));
            modified = connector.Modify(Entry("Mailbox", bobGuid), remove, Names("FullAccessUsers"));

            Assert.Equal(new[] { "EXAMPLE\\dave" }, modified.Attributes["FullAccessUsers"].Values.Cast<object>().Select(v => v.ToString()));
        }

        [Fact]
        public void GroupMembers_AreReadAndReplacedThroughTheMemberCmdlets()
        {
            var connector = Connected();
            var group = connector.Import(Import("DistributionGroup", "ObjectID", "Members")).Single();
            Assert.Equal(new[] { "bob" }, group.Attributes["Members"].Values.Cast<object>().Select(v => v.ToString()));

            connector.UpdateObjectReferenceAttributeValues(group, "Members", QcAttributeOperation.Add, new[] { Entry("Mailbox", annGuid) });

            var update = shell.Received.Single(c => c.Name == "Update-DistributionGroupMember");
            Assert.Equal(new object[] { "bob", annGuid.ToString() }, (object[])update["Members"]);
        }

        [Fact]
        public void GroupMembers_DeleteFailsWhenAnotherMemberCannotBeRead()
        {
            var connector = Connected();
            shell.Add("MailContact", "Identity", "example.test/Users/Carl", "Name", "carl", "Alias", "carl", "Guid", Guid.NewGuid());
            shell.Find("DistributionGroup", "Sales")["Members"] = new[] { "bob", "carl" };
            shell.Handlers["Get-MailContact"] = (s, c) => { throw new ShellError("The server is busy."); };
            var group = connector.Import(Import("DistributionGroup", "ObjectID", "Members")).Single();

            Assert.Single(connector.GetObjectReferenceAttributeValues(group, "Members", Names("ObjectID"))); // reading skips it
            Assert.ThrowsAny<Exception>(() => connector.UpdateObjectReferenceAttributeValues(group, "Members", QcAttributeOperation.Delete, new[] { Entry("Mailbox", bobGuid) }));
            Assert.DoesNotContain(shell.Received, c => c.Name == "Update-DistributionGroupMember");
        }
    }
}
