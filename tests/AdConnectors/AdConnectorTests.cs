using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Torritix.QuickConnect.Connectors.AdConnector;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.AdConnectors
{
    [Collection(Ldap.Collection)]
    public class AdConnectorTests : IDisposable
    {
        private readonly IConnect connector = Ldap.Load("AdConnector", "AdConnector");
        private readonly string ou = "ou=ad" + Guid.NewGuid().ToString("N").Substring(0, 8) + "," + Ldap.Root;

        /// <summary>A connection to one domain controller (the stand-in directory).</summary>
        private static Connection DcConnection(string password = Ldap.Secret)
        {
            return Ldap.Connection("bindOptions", "DomainController", "domainController", Ldap.Server, "user", Ldap.Admin, "password", password,
                "use-service-account", "false", "ssl-options", "None");
        }

        private IExport Connected(Connection connection = null)
        {
            connector.Connect((connection ?? DcConnection()).ConnectionParameters);
            return (IExport)connector;
        }

        public void Dispose()
        {
            connector.Disconnect();
            Ldap.Remove(ou);
            Ldap.Remove("cn=Torritix Software,cn=System," + Ldap.Root);
        }

        private List<SystemEntry> Import(string type)
        {
            return ((IImport)connector).Import(new ImportContext { ObjectType = type, AttributesToLoad = { "sn" } }).ToList();
        }

        [Fact]
        public void ConnectionCheckBindsTheDomainControllerOrFailsWithTheConnectMessage()
        {
            Connected();
            Assert.True(connector.IsConnected());

            var ex = Assert.Throws<ApplicationException>(() => Connected(DcConnection("wrong")));
            Assert.StartsWith("unable to connect to Active Directory:", ex.Message);
            Assert.False(connector.IsConnected());
            Assert.Equal("not connected to AD", Assert.Throws<ApplicationException>(() => Import("user")).Message);
        }

        [Fact]
        public void SchemaReadListsClassesAndTheirAttributes()
        {
            Connected();
            var schema = (ISchema)connector;

            Assert.Contains(schema.GetClasses(), c => c.Name == "group");
            Assert.Contains(schema.GetAttributes("user"), a => a.Name == "userPrincipalName");
        }

        [Fact]
        public void ImportTakesTheWellKnownFilterOfTheTypeAndItsScopeFilter()
        {
            Connected();
            var users = Import("user").Select(e => e.Path).ToList();
            var groups = Import("group").Select(e => e.Path).ToList();

            var filtered = DcConnection();
            new AdConnectionInfoHelper(filtered.ConnectionParameters).AddScopeLdapObjectFilter("user", "(sn=Smith)");
            Connected(filtered);

            Assert.Equal(new[] { "cn=Jane Doe,ou=People," + Ldap.Root, "cn=John Smith,ou=People," + Ldap.Root }, users.OrderBy(p => p));
            Assert.Equal(new[] { "cn=Staff,cn=Users," + Ldap.Root }, groups);
            Assert.Equal(new[] { "cn=John Smith,ou=People," + Ldap.Root }, Import("user").Select(e => e.Path));
        }

        [Fact]
        public void DeltaImportReturnsOnlyWhatChangedSinceTheLastRun()
        {
            Ldap.Add("dn: " + ou + "\nobjectClass: organizationalUnit\nou: " + ou.Substring(3, ou.IndexOf(',') - 3) + "\n");
            Ldap.DeltaReturnsOnlyTheChangedUser((IImport)connector, Connected(), ou);
        }

        [Fact]
        public void CreateModifyRenameMoveAndDeleteAGroup()
        {
            var export = Connected();
            export.Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            export.Create(Ldap.Create("organizationalUnit", ou, "sub"), new QcAttributeNameCollection());
            var group = export.Create(Ldap.Create("group", ou, "Team", new QcAttribute("description", "team")), new QcAttributeNameCollection { "objectGUID" });
            Assert.Equal("cn=Team," + ou, group.Path, ignoreCase: true);

            var update = new UpdateRequest();
            update.Attributes.Add(new QcAttributeModification("description", QcAttributeType.String, new[] { "team2" }, QcAttributeOperation.Replace));
            var modified = export.Modify(group, update, new QcAttributeNameCollection { "description" });
            var renamed = export.Rename(modified, new UpdateRequest { Name = "Team B" }, new QcAttributeNameCollection());
            var moved = export.Move(renamed, new UpdateRequest { ParentPath = "ou=sub," + ou }, new QcAttributeNameCollection());
            var reimported = ((IImport)connector).ReimportObject(group, new QcAttributeNameCollection { "description" }); // by its GUID
            export.Delete(moved);

            Assert.Equal("team2", modified.Attributes["description"].GetStringValue());
            Assert.Equal("cn=Team B," + ou, renamed.Path, ignoreCase: true);
            Assert.Equal("cn=Team B,ou=sub," + ou, moved.Path, ignoreCase: true);
            Assert.Equal(moved.Path, reimported.Path, ignoreCase: true);
            Assert.False(Ldap.Exists(moved.Path));
        }

        [Fact]
        public void AContainerFoundByPathIsFoundAgainByItsIdUnderItsNamingContext()
        {
            Connected().Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            var browse = (IBrowse)connector;

            var byId = browse.LookupContainerById(browse.LookupContainerByPath(ou).Id);

            Assert.Equal(ou, byId.Path, ignoreCase: true);
            Assert.Equal(ou.Substring(3, ou.IndexOf(',') - 3), byId.DisplayName);
            Assert.True(browse.IsParent(browse.LookupContainerByPath(Ldap.Root), byId));
        }

        [Fact]
        public void ImportedObjectsEachCarryTheirOwnObjectGuid()
        {
            Connected();
            Assert.Contains(((ISchema)connector).GetAttributes("container"), a => a.Name == "objectGUID" && a.Type == QcAttributeType.Binary);

            var guids = ((IImport)connector).Import(new ImportContext { ObjectType = "container", AttributesToLoad = { "objectGUID" } })
                .Select(g => g.Attributes.GetGuidValue("objectGUID")).ToList();

            Assert.True(guids.Count >= 3);
            Assert.DoesNotContain(Guid.Empty, guids);
            Assert.Equal(guids.Count, guids.Distinct().Count());
        }

        [Fact]
        public void PasswordSetOnCreateAndByModifyLetsTheUserBind()
        {
            const string password = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";
            var export = Connected();
            export.Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee"), new QcAttribute(password, "first-1")), new QcAttributeNameCollection());
            Assert.True(Ldap.CanBind(user.Path, "first-1"));

            var update = new UpdateRequest();
            update.Attributes.Add(new QcAttributeModification(password, QcAttributeType.String, new[] { "second-2" }, QcAttributeOperation.Replace));
            export.Modify(user, update, new QcAttributeNameCollection());

            Assert.True(Ldap.CanBind(user.Path, "second-2"));
            Assert.False(Ldap.CanBind(user.Path, "first-1"));
        }

        [Fact]
        public void GroupMembersResolveToTheirEntries()
        {
            Connected();
            var staff = new SystemEntry { Path = "cn=Staff,cn=Users," + Ldap.Root, ObjectType = "group" };

            var members = ((IObjectReferenceAttributesSupport)connector).GetObjectReferenceAttributeValues(staff, "member", new QcAttributeNameCollection { "sn" });

            Assert.Equal(new[] { "Doe", "Smith" }, members.Select(m => m.Attributes["sn"].GetStringValue()).OrderBy(s => s));
        }

        [Fact]
        public void BackLinkChangesOfAUserGoToTheForwardLinkOfItsGroups()
        {
            var export = Connected();
            export.Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            var a = export.Create(Ldap.Create("group", ou, "A"), new QcAttributeNameCollection());
            var b = export.Create(Ldap.Create("group", ou, "B"), new QcAttributeNameCollection());
            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee")), new QcAttributeNameCollection());
            var references = (IObjectReferenceAttributesSupport)connector;
            Func<SystemEntry, string[]> members = g => references.GetObjectReferenceAttributeValues(g, "member", new QcAttributeNameCollection()).Select(m => m.Path.ToLowerInvariant()).ToArray();

            references.UpdateObjectReferenceAttributeValues(user, "memberOf", QcAttributeOperation.Add, new[] { a, b });
            var added = new[] { members(a), members(b) };
            references.UpdateObjectReferenceAttributeValues(user, "memberOf", QcAttributeOperation.Delete, new[] { a });
            var deleted = new[] { members(a), members(b) };
            references.UpdateObjectReferenceAttributeValues(user, "memberOf", QcAttributeOperation.Replace, new[] { a }); // the old value b is read

            var userPath = user.Path.ToLowerInvariant();
            Assert.Equal(new[] { new[] { userPath }, new[] { userPath } }, added);
            Assert.Equal(new[] { new string[0], new[] { userPath } }, deleted);
            Assert.Equal(new[] { userPath }, members(a));
            Assert.Empty(members(b));
        }

        [Fact]
        public void ConnectionPointIsSavedFoundAndDeleted()
        {
            Connected();
            var points = (IConnectionPointSupport)connector;
            var protocol = Guid.NewGuid();
            var point = new ConnectionPointDescription
            {
                ProtocolVersion = protocol, ConnectionId = Guid.NewGuid(), QuickConnectServiceDNSName = "qc.example.local",
                ServiceURL = "net.tcp://qc.example.local:8000", CompanyName = "Torritix", LastUpdated = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                SupportedActions = new List<string> { "a", "b" }, UpdatePeriod = 15
            };

            points.SaveConnectionPoint(point);
            var found = points.EnumerateConnectionPoints(protocol).Single();
            points.DeleteConnectionPoint(point);

            Assert.Equal(point.ConnectionId, found.ConnectionId);
            Assert.Equal("net.tcp://qc.example.local:8000", found.ServiceURL);
            Assert.Equal(point.LastUpdated, found.LastUpdated);
            Assert.Equal(new[] { "a", "b" }, found.SupportedActions);
            Assert.Equal(15, found.UpdatePeriod);
            Assert.Empty(points.EnumerateConnectionPoints(protocol));
        }

        [Theory]
        [InlineData("qc.example.local", "qc.example.local-")]
        [InlineData("a-service-name-of-27-chars", "a-service-name-of-27-chars-")]
        [InlineData("a-much-longer-service-dns-name.example.local", "a-much-longer-service-dn...-")]
        public void ConnectionPointNameCutsLongServiceNames(string service, string prefix)
        {
            var id = Guid.NewGuid();
            Assert.Equal(prefix + id.ToString("D"), ConnectorConfig.MakeConnectionPointName(service, id));
        }

        private static IEnumerable<int> FailAfter(int count, Exception error)
        {
            for (int i = 0; i < count; i++) yield return i;
            throw error;
        }

        [Fact]
        public void ReferenceSearchStopsQuietlyOnlyOnTheToleratedError()
        {
            var tolerated = FailAfter(2, new COMException("size limit", 0x5011)).Catch<int, COMException>(e => e.ErrorCode == 0x5011);
            var other = FailAfter(2, new COMException("other", 0x5012)).Catch<int, COMException>(e => e.ErrorCode == 0x5011);

            Assert.Equal(new[] { 0, 1 }, tolerated);
            Assert.Throws<COMException>(() => other.ToList());
        }
    }
}
