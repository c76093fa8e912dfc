using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.Connectors.AdConnectorBase.MoveObjectStrategies;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies;
using IObjectCreationStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies.IObjectCreationStrategy;
using IMoveObjectStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies.IMoveObjectStrategy;
using INamingContexts = Torritix.QuickConnect.Connectors.AdsiConnector.INamingContexts;
using NamingContexts = Torritix.QuickConnect.Connectors.AdsiConnector.NamingContexts;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.AdConnectors
{
    public class AdConnectorBaseTests
    {
        internal class Request : ICreateRequest, IRenameRequest, IMoveRequest
        {
            public Guid RequestId { get; set; }
            public string ParentPath { get; set; }
            public string Name { get; set; }
            public IList<string> AlternativeNames { get; set; } = new List<string>();
            public string ObjectType { get; set; } = "user";
            public QcAttributeCollection Attributes { get; } = new QcAttributeCollection();
        }

        /// <summary>A directory in which some names are taken; records the names asked for.</summary>
        internal class TakenNames : IObjectCreationStrategy, IMoveObjectStrategy
        {
            public readonly HashSet<string> Taken = new HashSet<string>();
            public readonly List<string> Tried = new List<string>();

            public SystemEntry CreateObject(BindingInfo b, string type, string parent, string name, QcAttributeCollection a, string naming, QcAttributeNameCollection load)
            {
                return this.Make(parent, name);
            }

            public SystemEntry MoveObject(BindingInfo b, SystemEntry target, string parent, string name, QcAttributeNameCollection load)
            {
                return this.Make(parent, name);
            }

            private SystemEntry Make(string parent, string name)
            {
                this.Tried.Add(parent + "|" + name);
                if (this.Taken.Contains(name))
                {
                    throw new ObjectAlreadyExistException(name);
                }

                return new SystemEntry { Name = name, ParentPath = parent };
            }
        }

        private class Connector : AdConnectorBaseImpl
        {
            public readonly NamingContexts Contexts = new NamingContexts();
            public readonly TakenNames Directory = new TakenNames();

            protected override INamingContexts NamingContexts => this.Contexts;
            protected override BindingInfo GetReadOnlyBinding(string dn) => new BindingInfo();
            protected override BindingInfo GetReadWriteBinding(string dn) => new BindingInfo();
            protected override BindingInfo GetDefaultBinding() => null;
            protected override void CheckConnection() { }
            public override void Connect(IConnectionParameterCollection connectionParameters) { }
            public override bool IsConnected() => true;
            protected override IObjectCreationStrategy GetObjectCreationStrategy(string objectType) => this.Directory;
            protected override IMoveObjectStrategy GetMoveObjectStrategy() => this.Directory;

            public IList<ScopeEntry> Scope(IList<ScopeEntry> all, ContainerEntry nc, out bool needed) => this.GetScopeForNamingContext(all, nc, out needed);
            public bool Parent(string parentDn, string childDn) => this.IsParent(parentDn, childDn);
            public QcAttributeType Syntax(string adsSyntax) => this.GetAttributeSyntax(adsSyntax);
            public bool Reference(string adsSyntax) => this.IsReferenceAttribute(adsSyntax);
        }

        private static ContainerEntry Nc(string dn) => new ContainerEntry { Id = "id:" + dn, Path = dn };

        private static Connector Forest()
        {
            var c = new Connector();
            c.Contexts.Add(Nc("DC=a,DC=com"));
            c.Contexts.Add(Nc("DC=child,DC=a,DC=com"));
            return c;
        }

        [Fact]
        public void CreateTakesFirstFreeAlternativeName()
        {
            var c = new Connector();
            c.Directory.Taken.UnionWith(new[] { "Ann", "Ann1" });

            var created = c.Create(new Request { ParentPath = "OU=p", Name = "Ann", AlternativeNames = { "Ann1", "Ann2", "Ann3" } }, new QcAttributeNameCollection());

            Assert.Equal("Ann2", created.Name);
            Assert.Equal(new[] { "OU=p|Ann", "OU=p|Ann1", "OU=p|Ann2" }, c.Directory.Tried);
        }

        [Fact]
        public void CreateWithAllNamesTakenFailsNamingTheRequest()
        {
            var c = new Connector();
            c.Directory.Taken.UnionWith(new[] { "Ann", "Ann1" });

            var ex = Assert.Throws<AdConnectorBaseException>(() =>
                c.Create(new Request { ParentPath = "OU=p", Name = "Ann", AlternativeNames = { "Ann1" } }, new QcAttributeNameCollection()));

            Assert.Equal("Can't create object in AD: Ann.", ex.Message);
            Assert.IsType<ObjectAlreadyExistException>(ex.InnerException);
        }

        [Fact]
        public void MoveKeepsNameAndRenameKeepsParent()
        {
            var c = new Connector();
            c.Directory.Taken.Add("Bob");
            var target = new SystemEntry { Name = "Ann", Path = "CN=Ann,OU=p", ParentPath = "OU=p" };

            c.Move(target, new Request { ParentPath = "OU=q" }, new QcAttributeNameCollection());
            var renamed = c.Rename(target, new Request { Name = "Bob", AlternativeNames = { "Bob2" } }, new QcAttributeNameCollection());

            Assert.Equal(new[] { "OU=q|Ann", "OU=p|Bob", "OU=p|Bob2" }, c.Directory.Tried);
            Assert.Equal("Bob2", renamed.Name);
        }

        [Fact]
        public void ScopeGoesToTheNamingContextHoldingIt()
        {
            var c = Forest();
            var include = new ScopeEntry(Nc("OU=x,DC=child,DC=a,DC=com"), ScopeEntryType.Include);
            var exclude = new ScopeEntry(Nc("OU=y,DC=a,DC=com"), ScopeEntryType.Exclude);

            var parentScope = c.Scope(new[] { include, exclude }, Nc("DC=a,DC=com"), out bool parentNeeded);
            var childScope = c.Scope(new[] { include, exclude }, Nc("DC=child,DC=a,DC=com"), out bool childNeeded);
            var whole = c.Scope(new ScopeEntry[0], Nc("DC=a,DC=com"), out bool wholeNeeded);

            Assert.Equal(new[] { exclude }, parentScope);
            Assert.False(parentNeeded);
            Assert.Equal(new[] { include }, childScope);
            Assert.True(childNeeded);
            Assert.Equal("DC=a,DC=com", whole.Single().Container.Path);
            Assert.True(wholeNeeded);
        }

        [Theory]
        [InlineData("DC=a,DC=com", "CN=u,OU=x,DC=a,DC=com", true)]
        [InlineData("dc=A,dc=COM", "CN=u,DC=a,DC=com", true)]
        [InlineData("DC=a,DC=com", "DC=a,DC=com", false)]
        [InlineData("OU=x,DC=a,DC=com", "CN=u,OU=y,DC=a,DC=com", false)]
        [InlineData("DC=a,DC=com", "CN=u,DC=child,DC=a,DC=com", false)]
        public void ParentMustHoldTheChildInTheSameNamingContext(string parentDn, string childDn, bool expected)
        {
            Assert.Equal(expected, Forest().Parent(parentDn, childDn));
        }

        [Theory]
        [InlineData("INTEGER8", QcAttributeType.LargeInteger, false)]
        [InlineData("Boolean", QcAttributeType.Boolean, false)]
        [InlineData("GeneralizedTime", QcAttributeType.DateTime, false)]
        [InlineData("OctetString", QcAttributeType.Binary, false)]
        [InlineData("DN", QcAttributeType.ObjectReference, true)]
        [InlineData("DirectoryString", QcAttributeType.String, false)]
        public void SchemaSyntaxGivesTypeAndReference(string syntax, QcAttributeType type, bool isReference)
        {
            var c = new Connector();
            Assert.Equal(type, c.Syntax(syntax));
            Assert.Equal(isReference, c.Reference(syntax));
        }

        [Fact]
        public void ImportCookieKeepsOneUsnPerServerAndDomain()
        {
            var cookie = new LdapImportCookie();
            cookie.Add(new DomainImportCookie("DC=a,DC=com", new[] { new DcCookie("dc1", 100), new DcCookie("dc2", 200) }));
            cookie.Add(new DomainImportCookie("DC=b,DC=com", new[] { new DcCookie("dc3", 300) }));
            cookie["dc=A,dc=com"].AddDcCookie("DC1", 150);

            var copy = XmlTools.CreateFromXmlString<LdapImportCookie>(XmlTools.GetXmlRepresentation((IXmlSerializable)cookie));

            Assert.Equal(2, copy.Count);
            Assert.Equal(150, copy["DC=a,DC=com"].GetDcCookie("dc1").Usn);
            Assert.Equal(200, copy["DC=a,DC=com"].GetDcCookie("DC2").Usn);
            Assert.Equal("DC1", copy["DC=a,DC=com"].LastSetCookie.LdapServer);
            Assert.Equal(300, copy["DC=b,DC=com"].GetDcCookie("dc3").Usn);
            Assert.Null(copy["DC=b,DC=com"].GetDcCookie("dc1"));
        }

        [Fact]
        public void SchemaExtensionAddsUniversalThenClassAttributes()
        {
            var extension = new SchemaExtension();
            extension.ReadClassSchemaExtension(XmlReader.Create(new System.IO.StringReader(
                "<ClassSchemaExtension><Attributes>ext1</Attributes></ClassSchemaExtension>")));
            extension.ReadClassSchemaExtension(XmlReader.Create(new System.IO.StringReader(
                "<ClassSchemaExtension><ClassName>user</ClassName><Attributes> a;b,,c </Attributes></ClassSchemaExtension>")));

            Assert.Equal(new[] { "ext1", "a", "b", "c" }, extension.GetExtendedAttributes("USER"));
            Assert.Equal(new[] { "ext1" }, extension.GetExtendedAttributes("group"));
        }
    }
}
