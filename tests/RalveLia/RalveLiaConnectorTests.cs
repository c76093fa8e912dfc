using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.QuickConnect.Connectors.RalveLia;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using VI.DB;
using Xunit;

namespace Torritix.QuickConnect.Tests.RalveLia
{
    /// <summary>
    /// The connector's jobs, called through ConnectorImplProxy as the server finds and loads a
    /// connector (ConnectorConfig.xml in a sub-folder), against the in-memory stand-in of the
    /// identity-manager database (stubs/VI).
    /// </summary>
    public class RalveLiaConnectorTests : IDisposable
    {
        private readonly InMemoryDatabase _db;
        private readonly object _proxy = CreateConnector();
        private readonly string _sales, _it, _anna;

        public RalveLiaConnectorTests()
        {
            _db = new InMemoryDatabase("localhost", "rl_" + Guid.NewGuid().ToString("N"));
            _db.DefineTable("DialogTable", new[] { "TableName" }, null, "DisplayName", "IsMNTable", "IsDialogpart", "IsDeactivatedByPreProcessor", "UsageType", "TableType");
            _db.DefineTable("DialogColumn", new[] { "UID_DialogColumn" }, null, "TableName", "ColumnName", "Caption", "IsMultiValued", "DataType",
                "IsDynamicFK", "IsParentConnectColumn", "IsPKMember", "MinLen", "IsDeactivatedByPreProcessor");
            _db.DefineTable("DialogColumnRelation", new[] { "UID_ChildColumn", "UID_ParentColumn" }, null);
            _db.DefineTable("UNSRoot", new[] { "Ident_UNSRoot" }, "DisplayName", "DisplayName", "XObjectKey");
            _db.DefineTable("vi_v_UNSDomain", new[] { "Ident_Domain" }, null, "XProxyContext", "XObjectKey");
            _db.DefineTable("vi_v_UNSDomainAndContainer", new[] { "XObjectKey" }, "DisplayName", "DisplayName", "Ident_Domain", "ObjectKeyDomain", "UID_ParentContainer");
            UserTable("Domain", "UID_Domain", "Ident_Domain");
            UserTable("Container", "UID_Container", "CN", "UID_Domain", "UID_ParentContainer");
            UserTable("Account", "UID_Account", "CN", "LastName", "UID_Container", "Password");
            Reference("Container.UID_Domain", "Domain.UID_Domain");
            Reference("Account.UID_Container", "Container.UID_Container");

            _db["UNSRoot"].Insert("Ident_UNSRoot", "NS1", "DisplayName", "Directory");
            var domain = Key(_db["Domain"].Insert("UID_Domain", "DOM", "Ident_Domain", "corp"));
            _db["vi_v_UNSDomain"].Insert("XObjectKey", domain, "XProxyContext", "NS1", "Ident_Domain", "corp");
            _sales = Container("C1", "Sales", domain);
            _it = Container("C2", "IT", domain);
            _anna = Key(_db["Account"].Insert("UID_Account", "A1", "CN", "anna", "LastName", "Smith", "UID_Container", "C1"));

            var pars = new Params();
            pars.Add(ConnectionInfoHelper.Parameters.DBServer, _db.Server);
            pars.Add(ConnectionInfoHelper.Parameters.DBDatabase, _db.Name);
            pars.Add(ConnectionInfoHelper.Parameters.PasswordAttributes,
                "<PasswordAttrDefCollection><PasswordAttributeDefinitions><PasswordAttributeDefinition objectType=\"Account\" attribute=\"Password\" /></PasswordAttributeDefinitions></PasswordAttrDefCollection>");
            ((IConnect)_proxy).Connect(pars);
        }

        /// <summary>
        /// Loads the connector as the server does: its ConnectorConfig.xml in a sub-folder beside
        /// the server's assembly (copied there from the build output, where the runner shadow-copies).
        /// </summary>
        private static object CreateConnector()
        {
            var source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalveLia", ConnectorInfoProvider.ConnectorConfigFile);
            var target = Path.Combine(Path.GetDirectoryName(typeof(ConnectorInfoProvider).Assembly.Location), "RalveLia", ConnectorInfoProvider.ConnectorConfigFile);
            if (!File.Exists(target))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target);
            }
            var info = new ConnectorInfoProvider().GetConnectorInfoById("RalveLiaConnector");
            return Activator.CreateInstance(Assembly.Load(info.ImplementationDll).GetType(info.ImplementationType, true));
        }

        private void UserTable(string table, string pk, params string[] columns)
        {
            _db.DefineTable(table, new[] { pk }, columns[0], columns.Concat(new[] { pk, "XObjectKey", "XDateUpdated" }).ToArray());
            _db["DialogTable"].Insert("TableName", table, "DisplayName", table, "IsMNTable", false, "IsDialogpart", false,
                "IsDeactivatedByPreProcessor", false, "UsageType", "USERDATA", "TableType", "T");
            foreach (var c in new[] { pk }.Concat(columns).Concat(new[] { "XObjectKey", "XDateUpdated" }))
                _db["DialogColumn"].Insert("UID_DialogColumn", table + "." + c, "TableName", table, "ColumnName", c, "Caption", c,
                    "IsMultiValued", false, "DataType", 1, "IsDynamicFK", false, "IsParentConnectColumn", false,
                    "IsPKMember", c == pk, "MinLen", 0, "IsDeactivatedByPreProcessor", false);
        }

        private void Reference(string child, string parent)
        {
            _db["DialogColumnRelation"].Insert("UID_ChildColumn", child, "UID_ParentColumn", parent);
        }

        private string Container(string uid, string cn, string domain)
        {
            var key = Key(_db["Container"].Insert("UID_Container", uid, "CN", cn, "UID_Domain", "DOM"));
            _db["vi_v_UNSDomainAndContainer"].Insert("XObjectKey", key, "DisplayName", cn, "Ident_Domain", "corp", "ObjectKeyDomain", domain);
            return key;
        }

        private static string Key(DbObjectKey k) { return k.ToXmlString(); }

        private object Column(string table, string pk, string column) { return _db[table].Get(new[] { pk }, column); }

        private static SystemEntry Entry(string xObjectKey, string type)
        {
            var e = new SystemEntry { Path = xObjectKey, ObjectType = type };
            e.Attributes.Add("XObjectKey", xObjectKey);
            return e;
        }

        private static QcAttributeNameCollection Names(params string[] names)
        {
            var c = new QcAttributeNameCollection();
            c.AddRange(names);
            return c;
        }

        public void Dispose() { ((IConnect)_proxy).Disconnect(); }

        [Fact]
        public void Connect_OpensTheDatabase_AndRefusesAnUnknownOne()
        {
            Assert.True(((IConnect)_proxy).IsConnected());
            var pars = new Params();
            Assert.ThrowsAny<Exception>(() => ((IConnect)_proxy).Connect(pars));
            Assert.Contains("Account", ((ISchema)_proxy).GetClasses().Select(c => c.Name));
            var other = CreateConnector();
            pars.Add(ConnectionInfoHelper.Parameters.DBServer, "localhost");
            pars.Add(ConnectionInfoHelper.Parameters.DBDatabase, "no_such_db");
            Assert.Throws<InvalidOperationException>(() => ((IConnect)other).Connect(pars));
            Assert.False(((IConnect)other).IsConnected());
            Assert.ThrowsAny<Exception>(() => ((ISchema)other).GetClasses());
        }

        [Fact]
        public void Schema_ListsUserTables_AndTheirColumns()
        {
            var classes = ((ISchema)_proxy).GetClasses().Select(c => c.Name).ToList();
            Assert.Contains("Account", classes);
            Assert.Contains("Container", classes);
            var attrs = ((ISchema)_proxy).GetAttributes("Account").ToDictionary(a => a.Name, StringComparer.OrdinalIgnoreCase);
            Assert.True(attrs.ContainsKey("CN"));
            Assert.False(attrs.ContainsKey("XDateUpdated"));
            Assert.Equal(QcAttributeType.ObjectReference, attrs["UID_Container"].Type);
        }

        [Fact]
        public void Import_ReadsObjects_WithParentPath_AndCookieLimitsTheNextRun()
        {
            var ctx = new ImportContext { ObjectType = "Account" };
            ctx.AttributesToLoad.AddRange(new[] { "CN", "LastName" });
            var people = ((IImport)_proxy).Import(ctx).ToList();
            var anna = Assert.Single(people);
            Assert.Equal(_anna, anna.Path);
            Assert.Equal("anna", anna.Name);
            Assert.Equal(_sales, anna.ParentPath);
            Assert.Equal("Smith", anna.Attributes.GetStringValue("LastName"));
            Assert.NotNull(ctx.ImportCookie);

            Assert.Empty(((IImport)_proxy).Import(ctx).ToList());
        }

        [Theory]
        [InlineData(ScopeEntryType.Include, 1)]
        [InlineData(ScopeEntryType.Exclude, 0)]
        public void Import_KeepsOnlyObjectsInScope(ScopeEntryType type, int expected)
        {
            var ctx = new ImportContext { ObjectType = "Account" };
            ctx.ScopeConfiguration.Add(new ScopeEntry(new ContainerEntry { Id = _sales, Path = _sales }, type));
            Assert.Equal(expected, ((IImport)_proxy).Import(ctx).Count());
        }

        [Fact]
        public void Import_LeavesOutObjectsOutsideEveryScopeEntry()
        {
            var ctx = new ImportContext { ObjectType = "Account" };
            ctx.ScopeConfiguration.Add(new ScopeEntry(new ContainerEntry { Id = _it, Path = _it }, ScopeEntryType.Include));
            Assert.Empty(((IImport)_proxy).Import(ctx));
        }

        [Fact]
        public void Import_KeepsAnObjectOfASubContainerInItsScope()
        {
            var dev = Key(_db["Container"].Insert("UID_Container", "C3", "CN", "Dev", "UID_Domain", "DOM", "UID_ParentContainer", "C1"));
            _db["vi_v_UNSDomainAndContainer"].Insert("XObjectKey", dev, "DisplayName", "Dev", "Ident_Domain", "corp", "UID_ParentContainer", "C1");
            _db["Account"].Insert("UID_Account", "A2", "CN", "bob", "UID_Container", "C3");
            var ctx = new ImportContext { ObjectType = "Account" };
            ctx.ScopeConfiguration.Add(new ScopeEntry(new ContainerEntry { Id = dev, Path = dev }, ScopeEntryType.Include));
            Assert.Equal("bob", Assert.Single(((IImport)_proxy).Import(ctx)).Name);
        }

        [Fact]
        public void ConnectionInfo_ReadsSqlAuthenticationFromTheOlderKey()
        {
            var pars = new Params();
            pars.Add(ConnectionInfoHelper.ParametersOld.DBAuthType, "SQL");
            Assert.False(new ConnectionInfoHelper(pars).UseIntegrationSecurity);
        }

        [Fact]
        public void Proxy_RefusesCalls_AfterDisconnect_AndASecondConnect()
        {
            Assert.ThrowsAny<Exception>(() => ((IConnect)_proxy).Connect(new Params()));
            ((IConnect)_proxy).Disconnect();
            Assert.False(((IConnect)_proxy).IsConnected());
            Assert.ThrowsAny<Exception>(() => ((IExport)_proxy).Delete(Entry(_anna, "Account")));
            Assert.Equal(1, _db["Account"].Count);
        }

        [Fact]
        public void Browse_LooksUpContainers_AndTellsParents()
        {
            var browse = (IBrowse)_proxy;
            var ns = Assert.Single(browse.GetChildren(null));
            Assert.Equal("Directory", ns.DisplayName);
            var domain = Assert.Single(browse.GetChildren(ns));
            Assert.Equal(new[] { "IT", "Sales" }, browse.GetChildren(domain).Select(c => c.DisplayName).OrderBy(n => n));
            var dept = ((IBrowse)_proxy).LookupContainerById(_sales);
            Assert.Equal("Sales", dept.DisplayName);
            Assert.True(((IBrowse)_proxy).IsParent(dept, Entry(_anna, "Account")));
            Assert.False(((IBrowse)_proxy).IsParent(((IBrowse)_proxy).LookupContainerById(_it), Entry(_anna, "Account")));
        }

        [Fact]
        public void Create_WritesObjectUnderParent_WithMappedPassword()
        {
            var attrs = new QcAttributeCollection { new QcAttribute("CN", "bob"), new QcAttribute(Constants_PwdAttribute, "s3cret") };
            var created = ((IExport)_proxy).Create(new Request { ObjectType = "Account", ParentPath = _it, Attributes = attrs }, Names("CN"));
            var pk = OimObjectId.Create(created.Path).PK;
            Assert.Equal("bob", Column("Account", pk, "CN"));
            Assert.Equal("C2", Column("Account", pk, "UID_Container"));
            Assert.Equal("s3cret", Column("Account", pk, "Password"));
            Assert.Equal(_it, created.ParentPath);
        }

        private const string Constants_PwdAttribute = "password_0AAAE983-9DA8-47c7-A77C-608BF9787A7C";

        [Fact]
        public void Modify_ReplacesAndClearsValues()
        {
            var mods = new QcAttributeModificationCollection
            {
                new QcAttributeModification("LastName", QcAttributeType.String, new[] { "Jones" }, QcAttributeOperation.Replace),
                new QcAttributeModification("CN", QcAttributeType.String, new string[0], QcAttributeOperation.Delete),
            };
            var result = ((IExport)_proxy).Modify(Entry(_anna, "Account"), new Request { Mods = mods }, Names("LastName"));
            Assert.Equal("Jones", Column("Account", "A1", "LastName"));
            Assert.Null(Column("Account", "A1", "CN"));
            Assert.Equal("Jones", result.Attributes.GetStringValue("LastName"));
        }

        [Fact]
        public void Move_SetsTheNewParentKey()
        {
            var moved = ((IExport)_proxy).Move(Entry(_anna, "Account"), new Request { ParentPath = _it }, Names());
            Assert.Equal("C2", Column("Account", "A1", "UID_Container"));
            Assert.Equal(_it, moved.ParentPath);
        }

        [Fact]
        public void Rename_IsNotSupported()
        {
            Assert.Throws<NotSupportedException>(() => ((IExport)_proxy).Rename(Entry(_anna, "Account"), new Request(), Names()));
        }

        [Fact]
        public void Delete_RemovesTheRow()
        {
            ((IExport)_proxy).Delete(Entry(_anna, "Account"));
            Assert.Equal(0, _db["Account"].Count);
            Assert.Null(((IImport)_proxy).ReimportObject(Entry(_anna, "Account"), Names()));
        }

        [Theory]
        [InlineData(SyncStatusType.SendingFailed, "E")]
        [InlineData(SyncStatusType.SendingCompleted, "S")]
        [InlineData(SyncStatusType.UpToDate, null)]
        public void SyncStatus_WritesSendingStatesToXTouched(SyncStatusType status, string expected)
        {
            _db["Account"].Columns.Add("XTouched");
            ((ISyncStatusHandler)_proxy).HandleObjectSyncStatus(new ObjectSyncStatus(Entry(_anna, "Account"), status));
            Assert.Equal(expected, Column("Account", "A1", "XTouched"));
        }

        [Fact]
        public void ReferenceAttribute_IsReadThroughTheForeignKey()
        {
            var refs = ((IObjectReferenceAttributesSupport)_proxy).GetObjectReferenceAttributeValues(Entry(_anna, "Account"), "UID_Container", Names()).ToList();
            Assert.Equal(_sales, Assert.Single(refs).Path);
        }

        private class Params : List<IConnectionParameter>, IConnectionParameterCollection
        {
            private class P : IConnectionParameter
            {
                public string Name { get; set; }
                public string Value { get; set; }
                public bool IsEncrypted { get { return false; } }
                public bool MustBeEncrypted { get { return false; } }
            }

            public IConnectionParameter this[string name] { get { return this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); } }
            public bool Contains(string name) { return this[name] != null; }
            public IConnectionParameter Add(string name) { return Add(name, null); }
            public IConnectionParameter Add(string name, string value) { var p = new P { Name = name, Value = value }; Add(p); return p; }
            public IConnectionParameter Add(string name, string value, bool encrypt) { return Add(name, value); }
            public bool Remove(string name) { return RemoveAll(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) > 0; }
            public IConnectionParameterCollection Clone() { var c = new Params(); c.AddRange(this); return c; }
        }

        private class Request : ICreateRequest, IModifyAttributesRequest, IMoveRequest, IRenameRequest
        {
            public Guid RequestId { get { return Guid.Empty; } }
            public string ParentPath { get; set; }
            public string Name { get; set; }
            public IList<string> AlternativeNames { get { return new List<string>(); } }
            public string ObjectType { get; set; }
            public QcAttributeCollection Attributes { get; set; }
            public QcAttributeModificationCollection Mods { get; set; }
            QcAttributeModificationCollection IModifyAttributesRequest.Attributes { get { return Mods; } }
        }
    }
}
