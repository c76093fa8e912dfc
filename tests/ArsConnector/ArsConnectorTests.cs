using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.AdConnectors;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.ArsConnector
{
    /// <summary>
    /// The management-service connector as the server finds it (ArsConnector/ConnectorConfig.xml),
    /// against the stand-in directory (stubs/ldap: the service's RootDSE roots and edsa* attributes)
    /// reached through the ADSI stand-ins (EDMS: provider).
    /// </summary>
    [Collection(Ldap.Collection)]
    public class ArsConnectorTests : IDisposable
    {
        private readonly IConnect connector = Ldap.Load("ArsConnector", "ArsConnector");
        private readonly string ou = "ou=ars" + Guid.NewGuid().ToString("N").Substring(0, 8) + "," + Ldap.Root;

        internal static Connection ArsConnection(string password = Ldap.Secret)
        {
            return Ldap.Connection("server", Ldap.Server + ":389", "user", Ldap.Admin, "password", password, "use-service-account", "false");
        }

        private T Connected<T>()
        {
            connector.Connect(ArsConnection().ConnectionParameters);
            return (T)connector;
        }

        public void Dispose()
        {
            connector.Disconnect();
            Ldap.Remove(ou);
        }

        [Fact]
        public void ConnectionCheckFindsTheManagedDomainOrFails()
        {
            var browse = Connected<IBrowse>();
            Assert.True(connector.IsConnected());
            var roots = browse.GetChildren(null).ToList();
            Assert.Equal(2, roots.Count);
            Assert.Equal(Ldap.Root, browse.GetChildren(roots[0]).Single().Path, StringComparer.OrdinalIgnoreCase);
            Assert.Empty(browse.GetChildren(roots[1]));

            var ex = Assert.Throws<ApplicationException>(() => connector.Connect(ArsConnection("wrong").ConnectionParameters));
            Assert.StartsWith("Can't connect to the management service:", ex.Message);
            Assert.False(connector.IsConnected());
        }

        private IExport WithOu()
        {
            var export = Connected<IExport>();
            export.Create(Ldap.Create("organizationalUnit", Ldap.Root, ou.Substring(3, ou.IndexOf(',') - 3)), new QcAttributeNameCollection());
            return export;
        }

        [Fact]
        public void BrowseListsTheContainerClassesOfTheShippedConfiguration()
        {
            var browse = Connected<IBrowse>();
            var domain = browse.GetChildren(browse.GetChildren(null).First()).Single();

            var children = browse.GetChildren(domain).Select(c => c.Path).ToList();
            Assert.Contains("ou=People," + Ldap.Root, children, StringComparer.OrdinalIgnoreCase);
            Assert.Contains("cn=Users," + Ldap.Root, children, StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void SchemaReadListsClassesAndTheirAttributes()
        {
            var schema = Connected<ISchema>();

            Assert.Contains(schema.GetClasses(), c => c.Name == "user");
            Assert.Contains(schema.GetAttributes("user"), a => a.Name == "sn");
        }

        [Fact]
        public void ImportReadsTheUsersAndTheNextRunOnlyWhatChangedSince()
        {
            var import = Connected<IImport>();
            var full = new ImportContext { ObjectType = "user", AttributesToLoad = { "sAMAccountName" } };
            var all = import.Import(full).ToList();

            var delta = import.Import(new ImportContext { ObjectType = "user", AttributesToLoad = { "sAMAccountName" }, ImportCookie = full.ImportCookie }).ToList();

            Assert.Contains(all, e => e.Path == "cn=John Smith,ou=People," + Ldap.Root && e.Attributes["sAMAccountName"].GetStringValue() == "jsmith");
            Assert.Empty(delta);
        }

        [Fact]
        public void DeltaImportReturnsOnlyWhatChangedSinceTheLastRun()
        {
            // the ActiveRoles service publishes the domain's USN (stubs/ldap/usn.sh)
            Ldap.DeltaReturnsOnlyTheChangedUser((IImport)connector, WithOu(), ou);
        }

        [Fact]
        public void DeltaImportFindsAGroupWhoseMembersChangedByTheServiceUsnAlone()
        {
            var export = WithOu();
            var import = (IImport)connector;
            string a = "cn=Links A," + ou, b = "cn=Links B," + ou, john = "cn=John Smith,ou=People," + Ldap.Root;
            Ldap.Add(string.Join("\n", new[] { a, b }.Select(dn => "dn: " + dn + "\nobjectClass: group\nobjectClass: adObject\ncn: " + dn.Substring(3, dn.IndexOf(',') - 3) + "\nobjectCategory: group\ngroupType: -2147483646\n")));
            try
            {
                Ldap.Usn(a, b);
                var full = new ImportContext { ObjectType = "group", AttributesToLoad = { "member" } };
                var changed = import.Import(full).Single(e => e.Path.Equals(a, StringComparison.OrdinalIgnoreCase));

                // a link change: the domain's uSNChanged stays, only the service's edsaUsnChanged and USN move on
                var update = new UpdateRequest();
                update.Attributes.Add(new QcAttributeModification("member", QcAttributeType.String, new[] { john }, QcAttributeOperation.Add));
                export.Modify(changed, update, new QcAttributeNameCollection());
                Ldap.Usn("--links", a);
                var delta = new ImportContext { ObjectType = "group", AttributesToLoad = { "member" }, ImportCookie = full.ImportCookie };
                var found = import.Import(delta).ToList();
                var again = new ImportContext { ObjectType = "group", AttributesToLoad = { "member" }, ImportCookie = delta.ImportCookie };

                Assert.Equal(a, found.Single().Path, ignoreCase: true);
                Assert.Equal(john, found.Single().Attributes["member"].GetStringValue(), ignoreCase: true);
                Assert.Empty(import.Import(again));
            }
            finally
            {
                Ldap.Usn("--off");
            }
        }

        [Fact]
        public void CreateAndDeleteAnObject()
        {
            var export = WithOu();

            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee")), new QcAttributeNameCollection { "sn" });
            Assert.Equal("cn=Ann Lee," + ou, user.Path, ignoreCase: true);
            Assert.True(Ldap.Exists(user.Path));

            export.Delete(user);
            Assert.False(Ldap.Exists(user.Path));
        }

        [Fact]
        public void ModifyRenameAndMoveChangeTheEntry()
        {
            var export = WithOu();
            export.Create(Ldap.Create("organizationalUnit", ou, "sub"), new QcAttributeNameCollection());
            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee")), new QcAttributeNameCollection { "objectGUID" });

            var update = new UpdateRequest();
            update.Attributes.Add(new QcAttributeModification("sn", QcAttributeType.String, new[] { "Li" }, QcAttributeOperation.Replace));
            var modified = export.Modify(user, update, new QcAttributeNameCollection { "sn" });
            var renamed = export.Rename(modified, new UpdateRequest { Name = "Ann Li" }, new QcAttributeNameCollection());
            var moved = export.Move(renamed, new UpdateRequest { ParentPath = "ou=sub," + ou }, new QcAttributeNameCollection());
            var reimported = ((IImport)connector).ReimportObject(user, new QcAttributeNameCollection { "sn" }); // by its GUID

            Assert.Equal("Li", modified.Attributes["sn"].GetStringValue());
            Assert.Equal("cn=Ann Li," + ou, renamed.Path, ignoreCase: true);
            Assert.Equal("cn=Ann Li,ou=sub," + ou, moved.Path, ignoreCase: true);
            Assert.Equal(moved.Path, reimported.Path, ignoreCase: true);
        }

        [Fact]
        public void MembersOfAGroupAndGroupsOfAUserAreWrittenThroughTheForwardLink()
        {
            WithOu();
            string a = "cn=Links A," + ou, john = "cn=John Smith,ou=People," + Ldap.Root;
            Ldap.Add("dn: " + a + "\nobjectClass: group\nobjectClass: adObject\ncn: Links A\nobjectCategory: group\ngroupType: -2147483646\n");
            var group = new SystemEntry { Path = a, ObjectType = "group" };
            var user = new SystemEntry { Path = john, ObjectType = "user" };
            var references = (IObjectReferenceAttributesSupport)connector;
            Func<string[]> members = () => references.GetObjectReferenceAttributeValues(group, "member", new QcAttributeNameCollection()).Select(m => m.Path.ToLowerInvariant()).ToArray();

            references.UpdateObjectReferenceAttributeValues(group, "member", QcAttributeOperation.Add, new[] { user }); // forward link 2
            var added = members();
            references.UpdateObjectReferenceAttributeValues(user, "memberOf", QcAttributeOperation.Delete, new[] { group }); // back link 3

            Assert.Equal(new[] { john.ToLowerInvariant() }, added);
            Assert.Empty(members());
        }

        [Fact]
        public void AContainerFoundByPathIsFoundAgainByItsId()
        {
            WithOu();
            var browse = (IBrowse)connector;

            var byId = browse.LookupContainerById(browse.LookupContainerByPath(ou).Id);

            Assert.Equal(ou, byId.Path, ignoreCase: true);
            Assert.Equal(ou.Substring(3, ou.IndexOf(',') - 3), byId.DisplayName);
            Assert.True(browse.IsParent(browse.LookupContainerByPath(Ldap.Root), byId));
        }

        [Fact]
        public void PasswordSetOnCreateAndByModifyLetsTheUserBind()
        {
            // the password attribute as the server finds it in the connector's ConnectorConfig.xml
            var password = new ConnectorInfoProvider().GetConnectorInfoById("ArsConnector").PasswordsConfiguration["user"].PwdAttr;
            var export = WithOu();
            var user = export.Create(Ldap.Create("user", ou, "Ann Lee", new QcAttribute("sn", "Lee"), new QcAttribute(password, "first-1")), new QcAttributeNameCollection());
            Assert.True(Ldap.CanBind(user.Path, "first-1"));

            var update = new UpdateRequest();
            update.Attributes.Add(new QcAttributeModification(password, QcAttributeType.String, new[] { "second-2" }, QcAttributeOperation.Replace));
            export.Modify(user, update, new QcAttributeNameCollection());

            Assert.True(Ldap.CanBind(user.Path, "second-2"));
            Assert.False(Ldap.CanBind(user.Path, "first-1"));
        }

        internal static ConnectionPointDescription Point(Guid connectionId, string dnsName = "qc.example.local")
        {
            return new ConnectionPointDescription
            {
                ConnectionId = connectionId, QuickConnectServiceDNSName = dnsName, ServiceURL = "net.tcp://127.0.0.1:8732/QcPasswordService",
                ReplicationGroupId = Guid.NewGuid(), ServiceId = Guid.NewGuid(), LastUpdated = DateTime.UtcNow, ProtocolVersion = new Guid("{40B574A6-D275-4436-B9DA-8317DDAFA18F}"),
                SupportedActions = new List<string> { "PasswordSync" }, CompanyName = "Torritix Inc.", UpdatePeriod = 60,
            };
        }

        [Fact]
        public void ConnectionPointsAreSavedInTheDomainReadBackAndDeleted()
        {
            var points = Connected<IConnectionPointSupport>();
            var point = Point(Guid.NewGuid());
            try
            {
                points.SaveConnectionPoint(point);
                var found = points.EnumerateConnectionPoints(point.ProtocolVersion).Single(p => p.ConnectionId == point.ConnectionId);

                Assert.Equal(point.ServiceURL, found.ServiceURL);
                Assert.Equal(point.ReplicationGroupId, found.ReplicationGroupId);
                Assert.Equal(new[] { "PasswordSync" }, found.SupportedActions);
                Assert.Equal(60, found.UpdatePeriod);
            }
            finally
            {
                points.DeleteConnectionPoint(point);
            }
            Assert.DoesNotContain(points.EnumerateConnectionPoints(point.ProtocolVersion), p => p.ConnectionId == point.ConnectionId);
        }
    }
}
