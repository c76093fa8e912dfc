using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xunit;

namespace Torritix.QuickConnect.Tests.SqlServerStandIn
{
    /// <summary>
    /// Drives the SQL Server stand-in (stubs/SqlServerStandIn, started by .ci/run) with System.Data.SqlClient and
    /// the T-SQL forms that the server's storage code sends. QC_SQLSERVER names its address (default 127.0.0.1,1433).
    /// </summary>
    public class StandInDatabase : IDisposable
    {
        public const string Name = "qc_standin_tests";
        public static readonly string Server = Environment.GetEnvironmentVariable("QC_SQLSERVER") ?? "127.0.0.1,1433";

        public StandInDatabase()
        {
            using (var c = Open(null))
            {
                if (Scalar<int>(c, "IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @dbName) SELECT 1 ELSE SELECT 0", P("@dbName", Name)) == 1)
                    Run(c, "drop database [" + Name + "]");
                Run(c, "create database [" + Name + "]");
                Assert.Equal(1, Scalar<int>(c, "IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @dbName) SELECT 1 ELSE SELECT 0", P("@dbName", Name)));
            }
        }

        public static SqlConnection Open(string db = Name)
        {
            // Enlist off: under Mono, a WCF host or channel that another test opened leaves an ambient transaction on its thread.
            var b = new SqlConnectionStringBuilder { DataSource = Server, UserID = "qc", Password = "qc", Pooling = false, Enlist = false };
            if (db != null) b.InitialCatalog = db;
            var c = new SqlConnection(b.ConnectionString);
            c.Open();
            return c;
        }

        public static SqlParameter P(string name, object value) => new SqlParameter(name, value);

        public static SqlCommand Cmd(SqlConnection c, string sql, params SqlParameter[] ps)
        {
            var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddRange(ps);
            return cmd;
        }

        public static int Run(SqlConnection c, string sql, params SqlParameter[] ps) { using (var cmd = Cmd(c, sql, ps)) return cmd.ExecuteNonQuery(); }

        public static T Scalar<T>(SqlConnection c, string sql, params SqlParameter[] ps) { using (var cmd = Cmd(c, sql, ps)) return (T)cmd.ExecuteScalar(); }

        public void Dispose()
        {
            using (var c = Open(null)) Run(c, "drop database [" + Name + "]");
        }
    }

    public class SqlServerStandInTests : IClassFixture<StandInDatabase>
    {
        static int Run(SqlConnection c, string sql, params SqlParameter[] ps) => StandInDatabase.Run(c, sql, ps);
        static T Scalar<T>(SqlConnection c, string sql, params SqlParameter[] ps) => StandInDatabase.Scalar<T>(c, sql, ps);
        static SqlParameter P(string name, object value) => StandInDatabase.P(name, value);

        static void Create(SqlConnection c, string table)
        {
            Run(c, string.Format("if exists (select * from sysobjects where id = OBJECT_ID(N'[{0}]') and type in (N'U')) drop table [{0}]", table));
            Run(c, "create table [" + table + "] ([id] bigint identity(1,1) primary key, [ruleId] uniqueidentifier not null, [rule] xml not null, " +
                   "[isFailed] bit not null, [operation] tinyint, [time] datetime, [name] nvarchar(1024))");
        }

        static long Insert(SqlConnection c, string table, Guid rule, string xml, bool failed, byte op, DateTime time, string name, SqlTransaction tx = null)
        {
            using (var cmd = StandInDatabase.Cmd(c, "insert into [" + table + "] ([ruleId], [rule], [isFailed], [operation], [time], [name]) " +
                "values(@ruleId, @rule, @isFailed, @operation, @time, @name); set @XXXSIParam=SCOPE_IDENTITY();"))
            {
                cmd.Transaction = tx;
                cmd.Parameters.Add(new SqlParameter("@ruleId", SqlDbType.UniqueIdentifier) { Value = rule });
                cmd.Parameters.Add(new SqlParameter("@rule", SqlDbType.Xml) { Value = xml });
                cmd.Parameters.Add(new SqlParameter("@isFailed", SqlDbType.Bit) { Value = failed });
                cmd.Parameters.Add(new SqlParameter("@operation", SqlDbType.TinyInt) { Value = op });
                cmd.Parameters.Add(new SqlParameter("@time", SqlDbType.DateTime) { Value = time });
                cmd.Parameters.Add(new SqlParameter("@name", SqlDbType.NVarChar) { Value = (object)name ?? DBNull.Value });
                var id = new SqlParameter("@XXXSIParam", SqlDbType.BigInt) { Direction = ParameterDirection.Output };
                cmd.Parameters.Add(id);
                Assert.Equal(1, cmd.ExecuteNonQuery());
                return (long)id.Value;
            }
        }

        [Fact]
        public void RowInsertedWithParametersIsReadBackWithItsTypes()
        {
            using (var c = StandInDatabase.Open())
            {
                Create(c, "ps_Operation");
                var rule = Guid.NewGuid();
                var time = new DateTime(2024, 5, 6, 7, 8, 9, 120);
                long first = Insert(c, "ps_Operation", rule, "<rule name=\"a\"/>", true, 3, time, "x");
                Assert.Equal(first + 1, Insert(c, "ps_Operation", Guid.NewGuid(), "<rule/>", false, 0, time, null));

                using (var cmd = StandInDatabase.Cmd(c, "select * from [ps_Operation] where [id]=@id_0", P("@id_0", first)))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal(rule, r.GetGuid(r.GetOrdinal("ruleId")));
                    Assert.Equal("<rule name=\"a\"/>", r.GetString(r.GetOrdinal("rule")));
                    Assert.True(r.GetBoolean(r.GetOrdinal("isFailed")));
                    Assert.Equal((byte)3, r.GetByte(r.GetOrdinal("operation")));
                    Assert.Equal(time, r.GetDateTime(r.GetOrdinal("time")));
                    Assert.Equal("x", r.GetString(r.GetOrdinal("name")));
                    Assert.False(r.Read());
                }
                Assert.Equal(2, Scalar<int>(c, "select count(*) from [ps_Operation]"));
            }
        }

        [Fact]
        public void TableExistenceAndDropFollowSysobjects()
        {
            using (var c = StandInDatabase.Open())
            {
                const string exists = "select count(*) from sysobjects where id = OBJECT_ID(N'[t_exists]') and type in (N'U')";
                Create(c, "t_exists");
                Assert.Equal(1, Scalar<int>(c, exists));
                Run(c, "if exists (select * from sysobjects where id = OBJECT_ID(N'[t_exists]') and type in (N'U')) drop table [t_exists]");
                Assert.Equal(0, Scalar<int>(c, exists));
            }
        }

        [Fact]
        public void TableConstraintAfterTheLastColumnNeedsNoComma()
        {
            using (var c = StandInDatabase.Open())
            {
                // as 019 QcDbConnection.CreateTable writes a connector space
                Run(c, "create table [connectorSpace_x] ([objectId] uniqueidentifier not null, [objectType] nvarchar(256) not null, [systemEntry] xml not null " +
                       "CONSTRAINT [PK_connectorSpace_x] PRIMARY KEY CLUSTERED ([objectId], [objectType]))");
                const string insert = "insert into [connectorSpace_x] ([objectId], [objectType], [systemEntry]) values(@id, @type, '<e/>')";
                var id = Guid.NewGuid();
                Run(c, insert, P("@id", id), P("@type", "user"));
                Run(c, insert, P("@id", id), P("@type", "group"));
                Assert.Throws<SqlException>(() => Run(c, insert, P("@id", id), P("@type", "user")));
            }
        }

        [Fact]
        public void NTextParametersArriveWithTheirValue()
        {
            using (var c = StandInDatabase.Open())
            {
                // 016's 5.x ps_OperationHistory.runResults: an ntext column written by a parameterized insert
                Run(c, "create table [ntexts] ([id] int not null, [runResults] ntext)");
                foreach (var value in new object[] { "résumé", DBNull.Value })
                    Run(c, "insert into [ntexts] ([id], [runResults]) values(@id, @r)", P("@id", value is string ? 1 : 2), new SqlParameter("@r", SqlDbType.NText) { Value = value });
                Assert.Equal("résumé", Scalar<string>(c, "select [runResults] from [ntexts] where [id]=1"));
                Assert.IsType<DBNull>(Scalar<object>(c, "select [runResults] from [ntexts] where [id]=2"));
            }
        }

        [Fact]
        public void UpsertBatchInsertsOnlyWhenUpdateTouchedNothing()
        {
            using (var c = StandInDatabase.Open())
            {
                Run(c, "create table [versioningItems] ([id] bigint identity(1,1) primary key, [name] nvarchar(4000) not null, [version] bigint not null)");
                const string upsert = "update [versioningItems] set [version]=@version where [name]=@name_0 if (@@rowcount = 0 and @@error = 0) " +
                                      "insert into [versioningItems] ([name], [version]) values(@name, @version)";
                Assert.Equal(1, Run(c, upsert, P("@version", 1L), P("@name_0", "wf"), P("@name", "wf")));
                Assert.Equal(1, Run(c, upsert, P("@version", 2L), P("@name_0", "wf"), P("@name", "wf")));
                Assert.Equal(2L, Scalar<long>(c, "select [version] from [versioningItems] where [name]=@n", P("@n", "wf")));
                Assert.Equal(1, Scalar<int>(c, "select count(*) from [versioningItems]"));
            }
        }

        [Fact]
        public void TopLimitsTheWrappedQueryAfterOrdering()
        {
            using (var c = StandInDatabase.Open())
            {
                Create(c, "t_top");
                for (byte i = 1; i <= 4; i++) Insert(c, "t_top", Guid.NewGuid(), "<r/>", false, i, DateTime.Today, "n" + i);
                using (var cmd = StandInDatabase.Cmd(c, "select top 2 * from (select [operation], [name] from [t_top] where [name] LIKE '%' + @name_0 + '%') as innerQuery order by [operation] desc", P("@name_0", "n")))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read()); Assert.Equal("n4", r.GetString(1));
                    Assert.True(r.Read()); Assert.Equal("n3", r.GetString(1));
                    Assert.False(r.Read());
                }
            }
        }

        [Fact]
        public void XmlValueFilterReadsAttributes()
        {
            using (var c = StandInDatabase.Open())
            {
                Run(c, "create table [connections] ([id] uniqueidentifier primary key, [connectionConfig] xml not null)");
                var id = Guid.NewGuid();
                Run(c, "insert into [connections] ([id], [connectionConfig]) values(@id, @connectionConfig)",
                    new SqlParameter("@id", SqlDbType.UniqueIdentifier) { Value = id },
                    new SqlParameter("@connectionConfig", SqlDbType.Xml) { Value = "<connection name=\"Main LDAP\"/>" });
                Assert.Equal(id, Scalar<Guid>(c, "select [id] from [connections] where connectionConfig.value('(/connection/@name)[1]', 'nvarchar(256)') like @connectionConfig_0", P("@connectionConfig_0", "Main%")));
            }
        }

        [Fact]
        public void RollbackUndoesAndFailedStatementLeavesTransactionUsable()
        {
            using (var c = StandInDatabase.Open())
            {
                Create(c, "t_tx");
                using (var tx = c.BeginTransaction())
                {
                    Insert(c, "t_tx", Guid.NewGuid(), "<r/>", false, 1, DateTime.Today, "gone", tx);
                    tx.Rollback();
                }
                using (var tx = c.BeginTransaction())
                {
                    var bad = StandInDatabase.Cmd(c, "select * from [no_such_table]");
                    bad.Transaction = tx;
                    Assert.Equal(208, Assert.Throws<SqlException>(() => bad.ExecuteScalar()).Number);
                    Insert(c, "t_tx", Guid.NewGuid(), "<r/>", false, 1, DateTime.Today, "kept", tx);
                    tx.Commit();
                }
                Assert.Equal("kept", Scalar<string>(c, "select [name] from [t_tx]"));
            }
        }

        const string GetLock = "declare @res int\n exec @res = sp_getapplock @Resource = 'QC''lock', @LockMode = '{0}', @LockOwner = 'Session', @LockTimeout = {1}\n select @res";
        const string ReleaseLock = "declare @res int\n exec @res = sp_releaseapplock @Resource = 'QC''lock', @LockOwner = 'Session'\n select @res";

        [Fact]
        public void ApplicationLockExcludesOtherSessionsUntilReleased()
        {
            using (var a = StandInDatabase.Open())
            using (var b = StandInDatabase.Open())
            {
                Assert.Equal(0, Scalar<int>(a, string.Format(GetLock, "Exclusive", -1)));
                Assert.Equal(-1, Scalar<int>(b, string.Format(GetLock, "Shared", 0)));
                Assert.Equal(-1, Scalar<int>(b, string.Format(GetLock, "Exclusive", 200)));
                Assert.Equal(0, Scalar<int>(a, ReleaseLock));
                Assert.Equal(-999, Scalar<int>(a, ReleaseLock));
                Assert.Equal(0, Scalar<int>(b, string.Format(GetLock, "Shared", 0)));
                Assert.Equal(0, Scalar<int>(a, string.Format(GetLock, "Shared", 0)));
            }
        }

        [Fact]
        public void BulkCopySkipsIdentityAndJoinsTheTransaction()
        {
            using (var c = StandInDatabase.Open())
            {
                Create(c, "t_bulk");
                var table = new DataTable();
                foreach (var col in new[] { ("id", typeof(long)), ("ruleId", typeof(Guid)), ("rule", typeof(string)), ("isFailed", typeof(bool)),
                                            ("operation", typeof(byte)), ("time", typeof(DateTime)), ("name", typeof(string)) })
                    table.Columns.Add(col.Item1, col.Item2);
                for (int i = 0; i < 3; i++) table.Rows.Add(0L, Guid.NewGuid(), "<r/>", i == 1, (byte)i, DateTime.Today, "b" + i);
                using (var tx = c.BeginTransaction())
                {
                    using (var bulk = new SqlBulkCopy(c, SqlBulkCopyOptions.Default, tx) { DestinationTableName = "[t_bulk]" })
                        bulk.WriteToServer(table);
                    tx.Commit();
                }
                Assert.Equal(3, Scalar<int>(c, "select count(*) from [t_bulk]"));
                Assert.Equal(1, Scalar<int>(c, "select count(*) from [t_bulk] where [isFailed] = 1 and [name] = 'b1'"));
                Assert.Equal(3L, Scalar<long>(c, "select max([id]) from [t_bulk]"));
            }
        }

        [Fact]
        public void MissingDatabaseFailsTheLogin()
        {
            Assert.Throws<SqlException>(() => StandInDatabase.Open("qc_no_such_database").Dispose());
        }
    }
}
