using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdsiConnector;
using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;
using Request = Torritix.QuickConnect.Tests.AdConnectors.AdConnectorBaseTests.Request;

namespace Torritix.QuickConnect.Tests.AdConnectors
{
    public class AdsiConnectorTests
    {
        private class TakenNames : IObjectCreationStrategy
        {
            public readonly HashSet<string> Taken = new HashSet<string>();

            public SystemEntry CreateObject(BindingInfo b, string type, string parent, string name, QcAttributeCollection a, string naming, QcAttributeNameCollection load)
            {
                if (this.Taken.Contains(name))
                {
                    throw new ObjectAlreadyExistException(name);
                }

                return new SystemEntry { Name = name, ParentPath = parent };
            }
        }

        private class Connector : AdsiConnectorImpl
        {
            public readonly NamingContexts Contexts = new NamingContexts();
            public readonly TakenNames Directory = new TakenNames();

            protected override BindingInfo Binding => new BindingInfo();
            protected override INamingContexts NamingContexts => this.Contexts;
            protected override void CheckConnection() { }
            public override void Connect(IConnectionParameterCollection connectionParameters) { }
            public override bool IsConnected() => true;
            protected override string GetNamingAttributeForObjectType(string objectType) => "cn";
            protected override IObjectCreationStrategy GetObjectCreationStrategy(string objectType) => this.Directory;

            public IList<ScopeEntry> Scope(IList<ScopeEntry> all, ContainerEntry nc, out bool needed) => this.GetScopeForNamingContext(all, nc, out needed);
        }

        [Fact]
        public void CreateTakesFirstFreeAlternativeNameOrFails()
        {
            var c = new Connector();
            c.Directory.Taken.UnionWith(new[] { "Ann", "Ann1" });

            var created = c.Create(new Request { ParentPath = "OU=p", Name = "Ann", AlternativeNames = { "Ann1", "Ann2" } }, new QcAttributeNameCollection());
            var ex = Assert.Throws<AdsiConnectorBaseException>(() =>
                c.Create(new Request { ParentPath = "OU=p", Name = "Ann", AlternativeNames = { "Ann1" } }, new QcAttributeNameCollection()));

            Assert.Equal("Ann2", created.Name);
            Assert.Equal("Error creating directory entry by objectReference 'Ann'.", ex.Message);
            Assert.IsType<ObjectAlreadyExistException>(ex.InnerException);
        }

        [Fact]
        public void ScopeOfAForestGoesToTheNearestNamingContext()
        {
            var c = new Connector();
            c.Contexts.Add(new ContainerEntry { Id = "a", Path = "DC=a,DC=com" });
            c.Contexts.Add(new ContainerEntry { Id = "child", Path = "DC=child,DC=a,DC=com" });
            var exclude = new ScopeEntry(new ContainerEntry { Path = "OU=y,DC=child,DC=a,DC=com" }, ScopeEntryType.Exclude);

            var scope = c.Scope(new[] { exclude }, c.Contexts.GetById("CHILD"), out bool needed);
            c.Scope(new[] { exclude }, c.Contexts.GetById("a"), out bool parentNeeded);

            Assert.Equal(new[] { exclude }, scope);
            Assert.False(needed);
            Assert.False(parentNeeded);
        }

        [Fact]
        public void SchemaExtensionTakesEachNameOfAListWrittenWithSpaces()
        {
            var extension = new SchemaExtension();
            extension.ReadClassSchemaExtension(System.Xml.XmlReader.Create(new System.IO.StringReader(
                "<ClassSchemaExtension><ClassName>user</ClassName><Attributes>a; b, c</Attributes></ClassSchemaExtension>")));

            Assert.Equal(new[] { "a", "b", "c" }, extension.GetExtendedAttributes("user"));
        }

        [Fact]
        public void ImportCookieKeepsServerAndUsn()
        {
            var copy = XmlTools.CreateFromXmlString<LdapImportCookie>(
                XmlTools.GetXmlRepresentation((IXmlSerializable)new LdapImportCookie("dc1.a.com", 4711)));

            Assert.Equal("dc1.a.com", copy.Server);
            Assert.Equal(4711, copy.Usn);
        }
    }
}
