using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;
using Generic = Torritix.QuickConnect.Connectors.GenericLDAPConnector.ConnectorImpl;

namespace Torritix.QuickConnect.Tests.LdapConnectors
{
    /// <summary>The LDAP connectors (016) on the slapd of stubs/ldap (ldap://127.0.0.1:389, dc=example,dc=local).</summary>
    public class LdapConnectorTests
    {
        const string Domain = "dc=example,dc=local";

        internal static ConnectionParameterCollection Parameters(string user = "cn=admin," + Domain, string password = "secret")
        {
            var p = new ConnectionParameterCollection();
            p.Add("server", Environment.GetEnvironmentVariable("QC_LDAP_SERVER") ?? "127.0.0.1");
            p.Add("bind-type", "BindWithCredentials");
            if (user != null) p.Add("user", user);
            if (password != null) p.Add("password", password);
            return p;
        }

        class Create : ICreateRequest
        {
            public Guid RequestId { get; } = Guid.NewGuid();
            public string ParentPath { get; set; }
            public string Name { get; set; }
            public IList<string> AlternativeNames { get; set; } = new List<string>();
            public string ObjectType { get; set; }
            public QcAttributeCollection Attributes { get; } = new QcAttributeCollection();
        }

        class Change : IModifyAttributesRequest, IMoveRequest, IRenameRequest
        {
            public Guid RequestId { get; } = Guid.NewGuid();
            public QcAttributeModificationCollection Attributes { get; } = new QcAttributeModificationCollection();
            public string ParentPath { get; set; }
            public string Name { get; set; }
            public IList<string> AlternativeNames { get; set; } = new List<string>();
        }

        static SystemEntry New(IExport connector, string type, string name, string parent, params QcAttribute[] attributes)
        {
            var request = new Create { ObjectType = type, Name = name, ParentPath = parent };
            foreach (var a in attributes) request.Attributes.Add(a);
            return connector.Create(request, new QcAttributeNameCollection());
        }

        /// <summary>
        /// Every job of the connector as the server runs it: connection check, schema, browse, create (the server
        /// kind's naming attributes, alternative names when a name is taken), import in scope, modify, password set,
        /// rename, move, delete.
        /// </summary>
        [Fact]
        public void TheSunOneConnectorRunsEveryJobOnTheDirectory()
        {
            var connector = new Torritix.QuickConnect.Connectors.SunOneConnector.ConnectorImpl();
            connector.Connect(Parameters());
            string root = null;
            try
            {
                Assert.True(connector.IsConnected());
                Assert.Contains(connector.GetClasses(), c => c.Name == "inetOrgPerson");
                var attributes = connector.GetAttributes("inetOrgPerson").ToDictionary(a => a.Name);
                Assert.Equal(QcAttributeType.String, attributes["sn"].Type); // from the superior class person
                Assert.Equal(QcAttributeType.Binary, attributes["jpegPhoto"].Type);
                Assert.Equal(Domain, connector.GetChildren(null).Single().Path);

                root = New(connector, "organizationalUnit", "ldapconn" + Guid.NewGuid().ToString("N").Substring(0, 8), Domain).Path;
                Assert.StartsWith("ou=", root);
                var a = New(connector, "organizationalUnit", "a", root);
                var b = New(connector, "organizationalUnit", "b", root);
                Assert.Equal(new[] { a.Path, b.Path }, connector.GetChildren(connector.LookupContainerByPath(root)).Select(c => c.Path).OrderBy(p => p));

                var user = New(connector, "inetOrgPerson", "jdoe", a.Path, new QcAttribute("uid", "jdoe"), new QcAttribute("cn", "John Doe"), new QcAttribute("sn", "Doe"), new QcAttribute("mail", "jdoe@example.local"));
                Assert.Equal("uid=jdoe," + a.Path, user.Path);
                var taken = connector.Create(new Create { ObjectType = "inetOrgPerson", Name = "jdoe", AlternativeNames = { "jdoe2" }, ParentPath = a.Path, Attributes = { { "cn", "J" }, { "sn", "D" } } }, new QcAttributeNameCollection());
                Assert.Equal("uid=jdoe2," + a.Path, taken.Path);
                var other = New(connector, "inetOrgPerson", "other", b.Path, new QcAttribute("cn", "O"), new QcAttribute("sn", "O"));

                var context = new ImportContext { ObjectType = "inetOrgPerson" };
                context.AttributesToLoad.Add("mail");
                context.ScopeConfiguration.Add(new ScopeEntry(connector.LookupContainerById(root), ScopeEntryType.Include));
                context.ScopeConfiguration.Add(new ScopeEntry(connector.LookupContainerById(b.Path), ScopeEntryType.Exclude));
                var imported = connector.Import(context).ToList();
                Assert.Equal(new[] { "jdoe", "jdoe2" }, imported.Select(e => e.Name).OrderBy(n => n));
                Assert.Equal("jdoe@example.local", imported.Single(e => e.Name == "jdoe").Attributes.GetStringValue("mail"));

                var change = new Change();
                change.Attributes.Add(new QcAttributeModification("mail", QcAttributeType.String, new[] { "john@example.local" }, QcAttributeOperation.Replace));
                // the password as the server sets it: the connector's password attribute (ConnectorConfig.xml)
                change.Attributes.Add(new QcAttributeModification(Generic.NewPassword, QcAttributeType.String, new[] { "n3w-Secret" }, QcAttributeOperation.Replace));
                Assert.Equal("john@example.local", connector.Modify(user, change, new QcAttributeNameCollection { "mail" }).Attributes.GetStringValue("mail"));
                Bind(user.Path, "n3w-Secret");
                // with the old password: changed only where the old one is right
                Func<string, string, Change> passwordChange = (old, now) => new Change { Attributes = {
                    new QcAttributeModification(Generic.OldPassword, QcAttributeType.String, new[] { old }, QcAttributeOperation.Replace),
                    new QcAttributeModification(Generic.NewPassword, QcAttributeType.String, new[] { now }, QcAttributeOperation.Replace) } };
                Assert.ThrowsAny<Exception>(() => connector.Modify(user, passwordChange("wrong", "x"), new QcAttributeNameCollection()));
                connector.Modify(user, passwordChange("n3w-Secret", "n3wer"), new QcAttributeNameCollection());
                Bind(user.Path, "n3wer");
                Assert.ThrowsAny<Exception>(() => Bind(user.Path, "n3w-Secret"));
                // anonymous: credential binding without a user, as the migration writes it
                var anonymous = new Generic();
                anonymous.Connect(Parameters(null, null));
                Assert.Equal(Domain, anonymous.GetChildren(null).Single().Path);
                anonymous.Disconnect();

                var renamed = connector.Rename(user, new Change { Name = "jdoe2", AlternativeNames = { "john" } }, new QcAttributeNameCollection());
                Assert.Equal("uid=john," + a.Path, renamed.Path);
                var moved = connector.Move(renamed, new Change { ParentPath = b.Path }, new QcAttributeNameCollection());
                Assert.Equal(b.Path, moved.ParentPath);
                Assert.True(connector.IsParent(connector.LookupContainerByPath(root), moved));

                connector.Delete(moved);
                Assert.Null(connector.ReimportObject(moved, new QcAttributeNameCollection()));
            }
            finally
            {
                if (root != null) DeleteTree(connector, root);
                connector.Disconnect();
            }
        }

        internal static void Bind(string dn, string password)
        {
            var connector = new Generic();
            connector.Connect(Parameters(dn, password));
            connector.Disconnect();
        }

        internal static void DeleteTree(IImport connector, string root)
        {
            var context = new ImportContext { ObjectType = "top" };
            context.ScopeConfiguration.Add(new ScopeEntry(new ContainerEntry { Path = root }, ScopeEntryType.Include));
            foreach (var entry in connector.Import(context).ToList().OrderByDescending(e => e.Path.Length))
                ((IExport)connector).Delete(entry);
        }
    }
}
