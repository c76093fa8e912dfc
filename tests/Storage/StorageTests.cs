using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.QcProjects.DBConnection;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.Storage
{
    public class FilterExpressionTests
    {
        static readonly TableColumn Id = new TableColumn("id", "bigint", SqlDbType.BigInt);
        static readonly TableColumn Name = new TableColumn("name", "nvarchar(10)", SqlDbType.NVarChar);

        [Fact]
        public void FiltersAreJoinedWithAndAndEachGetsItsOwnParameter()
        {
            SqlParameter[] pars;
            var expr = new ColumnFilter[]
            {
                new EqualColumnFilter(Id, 5L),
                new IsNullColumnFilter(Name),
                new LikeContainsColumnFilter(Name, "a%b"),
            }.BuildFilterExpression(out pars);

            Assert.Equal("[id]=@id_0 and [name] is null and [name] LIKE '%' + @name_2 + '%'", expr);
            Assert.Equal(new[] { "@id_0", "@name_2" }, pars.Select(p => p.ParameterName));
            Assert.Equal("a%b", pars[1].Value);
            Assert.Equal(SqlDbType.NVarChar, pars[1].SqlDbType);
        }

        [Fact]
        public void NoFiltersGiveNoExpression()
        {
            SqlParameter[] pars;
            Assert.Null(new ColumnFilter[0].BuildFilterExpression(out pars));
            Assert.Empty(pars);
        }

        [Fact]
        public void OrFilterIsParenthesisedAndNestsParameterSuffixes()
        {
            SqlParameter[] pars;
            var expr = new ColumnFilter[]
            {
                new GreaterColumnFilter(Id, 1L),
                new OrColumnFilter(new ColumnFilter[] { new EqualColumnFilter(Id, 2L), new LessOrEqualColumnFilter(Id, 3L) }),
            }.BuildFilterExpression(out pars);

            Assert.Equal("[id]>@id_0 and ([id]=@id_1_0 or [id]<=@id_1_1)", expr);
            Assert.Equal(3, pars.Select(p => p.ParameterName).Distinct().Count());
        }

        [Fact]
        public void KeyFiltersUseIsNullForMissingValues()
        {
            var values = new ColumnWithValueCollection();
            values.Add(new ColumnWithValue(Id, 7L));
            values.Add(new ColumnWithValue(Name, null));

            SqlParameter[] pars;
            var expr = values.CreateColumnFilters(new[] { Name, Id }).BuildFilterExpression(out pars);

            Assert.Equal("[name] is null and [id]=@id_1", expr);
            Assert.Single(pars);
        }

        [Theory]
        [InlineData(OperationSide.None, "1=0")]
        [InlineData(OperationSide.SourceObject, "src.value('(/systemEntry/attributes/attr[@name=\"cn\"]/values/value)[1]', 'nvarchar(256)') like @src_0")]
        [InlineData(OperationSide.SourceObject | OperationSide.TargetObject, "(src.value('(/systemEntry/attributes/attr[@name=\"cn\"]/values/value)[1]', 'nvarchar(256)') like @src_0_0 or dst.value('(/systemEntry/attributes/attr[@name=\"cn\"]/values/value)[1]', 'nvarchar(256)') like @dst_0_1)")]
        public void OperationFiltersSearchTheChosenSides(OperationSide side, string expected)
        {
            var filter = new OperationPropertyFilter(new PropertyFilter(new QcAttributePropertyDescriptor("cn"), "x%"), side);

            SqlParameter[] pars;
            var expr = new[] { filter }.CreateOperationColumnFilters("src", "dst", "req", null).ToArray().BuildFilterExpression(out pars);

            Assert.Equal(expected, expr);
            Assert.All(pars, p => Assert.Equal("x%", p.Value));
        }

        [Fact]
        public void AttributeNamesAreQuotedForTheSqlLiteral()
        {
            var expr = new SystemEntryAttributeColumnFilter("src", "o'x", "v").BuildFilterExpression("_0", new System.Collections.Generic.List<SqlParameter>());
            Assert.Contains("[@name=\"o''x\"]", expr);
        }
    }

    public class ConnectorSpaceStatsTests
    {
        static DbConfig Db(string name) => new DbConfig { DataSource = Torritix.QuickConnect.Tests.SqlServerStandIn.StandInDatabase.Server, Database = name, UserId = "qc" };

        [Fact]
        public void LastValueOfOneTypeLeavesOtherTypesOut()
        {
            // On a thread of its own, as in ConfigurationDatabaseTests (Mono's WCF leaves an ambient transaction behind).
            Task.Factory.StartNew(() =>
            {
                var configuration = Db("qc_test_stats_configuration");
                var execution = Db("qc_test_stats_execution");
                var manager = ConfigManagers.DbConfigurationManager;
                try
                {
                    foreach (var db in new[] { configuration, execution })
                    {
                        if (manager.IsDbExists(db)) manager.DropDb(db);
                        manager.CreateDb(db);
                    }
                    manager.CreateDbContent(configuration, execution, Guid.NewGuid(),
                        new ServiceInstanceInfo { ServiceId = Guid.NewGuid(), ComputerName = "host", ServiceVersion = "6.0" }, "key", "hash");
                    DBConnectionProvider.ResetConfigurationDb(configuration);
                    DBConnectionProvider.ResetExecutionDb(execution);

                    var space = DbManagers.ConnectorSpaceManager.GetConnectorSpace(Guid.NewGuid(), true);
                    space.AddImportedObjectsStat("user", 5);
                    Thread.Sleep(50);
                    space.AddImportedObjectsStat("group", 9);

                    Assert.Equal(5, space.GetImportedObjectsStats("user").LastValue);
                }
                finally
                {
                    foreach (var db in new[] { configuration, execution })
                        if (manager.IsDbExists(db)) manager.DropDb(db);
                }
            }, TaskCreationOptions.LongRunning).GetAwaiter().GetResult();
        }
    }

    public class StoredXmlTests
    {
        [Fact]
        public void MergedValuesKeepTextThatXmlWouldAlter()
        {
            var values = new QcMergedAttributeValues(new[] { "plain", "  ", "a\r\nb", "bad\u0001char", null });

            var copy = XmlTools.CreateFromXmlString<QcMergedAttributeValues>(values.GetXmlRepresentation());

            Assert.Equal(new[] { "plain", "  ", "a\r\nb", "bad\u0001char", "" }, copy.Values);
        }

        [Fact]
        public void ImportContextKeepsCookieAndImportedAttributes()
        {
            var context = new ImportedDataContext { ImportCookie = "c-1", ImportedAttributes = new Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection { "cn", "mail" } };

            var copy = XmlTools.CreateFromXmlString<ImportedDataContext>(context.GetXmlRepresentation());

            Assert.Equal("c-1", copy.ImportCookie);
            Assert.Equal(new[] { "cn", "mail" }, copy.ImportedAttributes.OrderBy(n => n));
            Assert.Null(copy.Scope);
        }
    }

    public class VersioningEventTests
    {
        class Listener
        {
            public int Calls;
            public void OnChanged(object sender, EventArgs e) { Calls++; }
        }

        [Fact]
        public void WeakEventCallsLiveHandlersAndCanRemoveThem()
        {
            var ev = new DelegateWeakEvent<EventArgs>();
            var a = new Listener();
            var b = new Listener();
            ev.Add(a.OnChanged);
            ev.Add(b.OnChanged);
            ev.Remove(b.OnChanged);

            ev.Raise(this, EventArgs.Empty);

            Assert.Equal(1, a.Calls);
            Assert.Equal(0, b.Calls);
        }

        [Fact]
        public void WeakEventRejectsClosures()
        {
            var ev = new DelegateWeakEvent<EventArgs>();
            int n = 0;
            Assert.Throws<ArgumentException>(() => ev.Add((s, e) => n++));
        }
    }
}
