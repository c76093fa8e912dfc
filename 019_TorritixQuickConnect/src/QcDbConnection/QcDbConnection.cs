/*
 * Wraps one SQL Server connection and turns table names, column descriptions, records and column
 * filters into T-SQL text that it runs with bound parameters. Every statement goes through
 * CreateCommand, which applies the shared timeout, adds the parameters and enlists the command in
 * the single transaction held in currentTransaction. The table-building, insert, upsert, update,
 * delete and count helpers execute at once. The select and query methods return lazy sequences
 * that run nothing until enumerated and then stream rows from an open reader. A transaction begun
 * here must be disposed before another can begin, because only its Dispose clears the shared slot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torritix.QuickConnect.QcProjects.BulkInsert;
using Torritix.QuickConnect.QcProjects.Tables;
using System.Text;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.QcDbConnection
{
    /// <summary>
    /// No code here opens the wrapped connection; it is used as passed in, and Dispose disposes it,
    /// so this object owns the connection for its lifetime.
    /// </summary>
    internal class QcDbConnection : IQcDbConnection
    {
        /// <summary>
        /// One logger serves all instances; it records lock failures and, at debug level, every
        /// command text with its parameter values and the rows affected.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Ties a SqlTransaction to the connection that began it, so that disposing the transaction
        /// can free that connection's single transaction slot.
        /// </summary>
        private class QcDbTransaction : IQcDbTransaction
        {
            private readonly QcDbConnection connection;
            /// <summary>
            /// Exposed so that CreateCommand and the bulk inserter can attach their commands to the
            /// same server transaction.
            /// </summary>
            private readonly SqlTransaction innerTransaction;

            public QcDbTransaction(QcDbConnection connection, SqlTransaction transaction)
            {
                this.innerTransaction = transaction;
                this.connection = connection;
            }

            public SqlTransaction InnerTransaction
            {
                get { return innerTransaction; }
            }

            public IQcDbConnection Connection
            {
                get { return connection; }
            }

            /// <summary>
            /// Commit and Rollback leave currentTransaction set. Until Dispose runs,
            /// BeginTransaction still throws and new commands are still given this finished
            /// transaction, so callers should dispose right after either call.
            /// </summary>
            public void Commit()
            {
                innerTransaction.Commit();
            }
            public void Rollback()
            {
                innerTransaction.Rollback();
            }

            public void Dispose()
            {
                // The slot is cleared before the inner transaction is disposed, so it is freed
                // even if that disposal throws.
                connection.currentTransaction = null;
                innerTransaction.Dispose();
            }
        }

        private readonly SqlConnection connection;
        /// <summary>
        /// At most one transaction exists per connection; null means statements run outside any
        /// transaction.
        /// </summary>
        private QcDbTransaction currentTransaction;

        /// <summary>
        /// Passed to SqlCommand.CommandTimeout, which counts seconds, so the default allows each
        /// command 6000 seconds (100 minutes); in SqlClient zero means wait without limit.
        /// </summary>
        private int commandsTimeout = 6000;
        
        /// <summary>
        /// Any value of zero or below, including the default -1, means no row limit. A positive
        /// value makes GetQueryResult wrap every select in a TOP clause. Scalar and count queries
        /// are not limited.
        /// </summary>
        private int selectResultsLimit = -1;


        #region Constructors

        public QcDbConnection(SqlConnection connection)
        {
            this.connection = connection;
        }

        #endregion

        /// <summary>
        /// CreateCommand reads this each time it builds a command, so a change affects commands
        /// created afterwards and not a reader already running.
        /// </summary>
        public int CommandsTimeout
        {
            get { return commandsTimeout; }
            set { commandsTimeout = value; }
        }
        
        public int SelectResultsLimit
        {
            get { return selectResultsLimit; }
            set { selectResultsLimit = value; }
        }

        public ConnectionState State
        {
            get { return connection.State; }
        }

        /// <summary>
        /// Uses the server's default isolation level. A second call before the first transaction is
        /// disposed throws instead of nesting.
        /// </summary>
        public IQcDbTransaction BeginTransaction()
        {
            if (currentTransaction != null)
            {
                throw new InvalidOperationException("Parallel transactions are not supported.");
            }

            currentTransaction = new QcDbTransaction(this, connection.BeginTransaction());
            return currentTransaction;
        }

        /// <summary>
        /// Same as the overload above but with an explicit isolation level; the one-transaction
        /// rule applies in the same way.
        /// </summary>
        public IQcDbTransaction BeginTransaction(IsolationLevel iso)
        {
            if (currentTransaction != null)
            {
                throw new InvalidOperationException("Parallel transactions are not supported.");
            }

            currentTransaction = new QcDbTransaction(this, connection.BeginTransaction(iso));
            return currentTransaction;
        }

        public IQcDbTransaction CurrentTransaction
        {
            get { return currentTransaction; }
        }

        /// <summary>
        /// These overloads fill in defaults and end in the five-argument form: Exclusive mode,
        /// Session owner and timeout -1 unless given. For example, SetLock("x") becomes
        /// SetLock("x", Exclusive, Session, -1).
        /// </summary>
        public IQcDbLock SetLock(string lockName)
        {
            return SetLock(lockName, DbLockMode.Exclusive);
        }

        public IQcDbLock SetLock(string lockName, DbLockMode mode)
        {
            return SetLock(lockName, mode, DbLockOwner.Session);
        }

        public IQcDbLock SetLock(string lockName, DbLockMode mode, int timeout)
        {
            return SetLock(lockName, mode, DbLockOwner.Session, timeout);
        }

        public IQcDbLock SetLock(string lockName, DbLockMode mode, DbLockOwner owner)
        {
            return SetLock(lockName, mode, owner, -1);
        }

        /// <summary>
        /// On success the caller gets the lock object and is responsible for it. On any exception
        /// the object is disposed here and the same exception is rethrown with its stack intact, so
        /// a failed attempt leaves nothing for the caller to release.
        /// </summary>
        public IQcDbLock SetLock(string lockName, DbLockMode mode, DbLockOwner owner, int timeout)
        {
            var locker = new DbApplicationLock(this, lockName, mode, owner, timeout);
            try
            {
                locker.SetLock();
                return locker;
            }
            catch (Exception ex)
            {
                log.ErrorException("Set lock failed!", ex);
                locker.Dispose();
                throw;
            }
        }


        public IBulkInsert<T> CreateBulkInserter<T>(StorageTable destinationTable, Converter<T, TableRecord> recordCreator)
        {
            return CreateBulkInserter(destinationTable, recordCreator, SqlBulkCopyOptions.Default);
        }

        /// <summary>
        /// The inserter gets the raw connection and whatever transaction is current at this moment.
        /// A transaction begun later is not seen by it, and commandsTimeout is not passed along.
        /// </summary>
        public IBulkInsert<T> CreateBulkInserter<T>(StorageTable destinationTable, Converter<T, TableRecord> recordCreator, SqlBulkCopyOptions copyOptions)
        {
            var trans = currentTransaction != null ? currentTransaction.InnerTransaction : null;
            return new SqlBulkInsert<T>(connection, copyOptions, trans, destinationTable, recordCreator);
        }

        // -- Utility methods --

        public void CreateTable(string tableName, TableColumnCollection columns, PrimaryKeyConstraint primaryKeyConstraint,
            IList<TableIndex> indexes, IList<TableForeignKey> foreignKeys)
        {
            // All statements below share one transaction: the caller's if one is open, otherwise a
            // new one. A new one is committed only when the table, its indexes and its foreign
            // keys were all created, so a failure part way rolls the table creation back too.
            ExecuteInTransacion(() =>
            {
                StringBuilder sqlCommand = new StringBuilder();

                // For tableName "Orders" with a key on Id the text becomes "create table [Orders]
                // (<column definitions> CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED (<Id>))",
                // with the column parts coming from TableColumnUtils.
                sqlCommand.AppendFormat("create table [{0}]", tableName);
                sqlCommand.Append(" (");

                sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsWithDataTypeString(columns));

                // A null constraint, or one with no columns, creates the table without any primary
                // key.
                if (primaryKeyConstraint != null && primaryKeyConstraint.Columns.Count > 0)
                {
                    sqlCommand.AppendFormat(" CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED (", tableName);
                    sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsString(primaryKeyConstraint.Columns));
                    sqlCommand.Append(")");
                }

                sqlCommand.Append(")");

                ExecuteNonQuery(sqlCommand.ToString());


                // Each index is a separate statement run after the table exists. With no UNIQUE or
                // CLUSTERED keyword, SQL Server creates a plain nonclustered index.
                foreach (var index in indexes)
                {
                    sqlCommand = new StringBuilder();
                    sqlCommand.AppendFormat("create index [{1}] on [{0}]", tableName, index.Name);
                    sqlCommand.Append(" (");
                    sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsString(index.Columns));
                    sqlCommand.Append(")");

                    ExecuteNonQuery(sqlCommand.ToString());
                }

                // The constraint name joins both table names, for example FK_Orders_Customers for
                // Orders referencing Customers. The referenced table and its columns must already
                // exist, since each ALTER runs at once.
                foreach (var fk in foreignKeys)
                {
                    string sqlCmd = string.Format(
@"ALTER TABLE [{0}] ADD CONSTRAINT [FK_{0}_{2}] FOREIGN KEY({1}) REFERENCES [{2}] ({3}) ON DELETE {4}",
                        tableName, 
                        TableColumnUtils.GetConcatenatedColumnsString(fk.FKColumns), 
                        fk.PKTableName, 
                        TableColumnUtils.GetConcatenatedColumnsString(fk.PKColumns),
                        fk.OnDeleteActionString);
                    ExecuteNonQuery(sqlCmd);
                }
            });
        }

        public void CreateTable(string tableName, TableColumnCollection columns)
        {
            // Empty collections make both loops in the full overload run zero times.
            CreateTable(tableName, columns, null, EmptyArray<TableIndex>.Instance, EmptyArray<TableForeignKey>.Instance);
        }

        public void CreateTable(StorageTable table)
        {
            CreateTable(table.TableName, table.Columns, table.PrimaryKeyConstraint, table.Indexes, table.ForeignKeys);
        }

        public bool IsTableExists(string tableName)
        {
            // OBJECT_ID yields NULL when no object matches, so the count is 0 or 1. Type U
            // restricts the check to user tables, so a view with that name counts as absent.
            return 0 != GetScalarQueryResult<System.Int32>(
                String.Format("select count(*) from sysobjects where id = OBJECT_ID(N'[{0}]') and type in (N'U')", tableName));
        }

        public bool IsTableExists(StorageTable table)
        {
            return IsTableExists(table.TableName);
        }

        public void DropTable(string tableName)
        {
            // The existence check in the same batch makes dropping a missing table a silent no-op
            // rather than an error; like the check above, it matches only user tables.
            ExecuteNonQuery(
                String.Format("if exists (select * from sysobjects where id = OBJECT_ID(N'[{0}]') and type in (N'U')) drop table [{0}]",
                              tableName));
        }

        public void DropTable(StorageTable table)
        {
            DropTable(table.TableName);
        }

        public void InsertTableRecord(string tableName, TableRecord record)
        {
            // The column list and the parameters are both built from the record's
            // ColumnsWithValues through ExceptAutoGenerated, which keeps the names in the SQL text
            // matching the bound parameters.
            var columns = TableColumnUtils.ExceptAutoGenerated(TableColumnUtils.GetTableColumns(record.ColumnsWithValues));

            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("insert into [{0}]", tableName);
            sqlCommand.Append(" (");
            sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsString(columns));
            sqlCommand.Append(") values(");
            sqlCommand.Append(TableColumnUtils.GetConcatenatedValuesString(columns));
            sqlCommand.Append(")");

            string SQL = sqlCommand.ToString();
            SqlParameter[] parameters = TableColumnUtils.CreateSqlParameters
                (TableColumnUtils.ExceptAutoGenerated(record.ColumnsWithValues));

            ExecuteNonQuery(SQL, parameters);
        }

        /// <summary>
        /// Appends SCOPE_IDENTITY to the same batch and reads it through an output parameter, so
        /// the value comes from this insert even if other sessions insert at the same time.
        /// </summary>
        public T InsertTableRecordReturnScopeIdentity<T>(string tableName, TableRecord record)
        {
            var columns = TableColumnUtils.ExceptAutoGenerated(TableColumnUtils.GetTableColumns(record.ColumnsWithValues));

            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("insert into [{0}]", tableName);
            sqlCommand.Append(" (");
            sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsString(columns));
            sqlCommand.Append(") values(");
            sqlCommand.Append(TableColumnUtils.GetConcatenatedValuesString(columns));
            sqlCommand.Append("); set @XXXSIParam=SCOPE_IDENTITY();");

            string SQL = sqlCommand.ToString();
            SqlParameter[] parameters = TableColumnUtils.CreateSqlParameters
                (TableColumnUtils.ExceptAutoGenerated(record.ColumnsWithValues));
            // One extra slot at the end holds the output parameter that receives the identity.
            SqlParameter[] allParameters = new SqlParameter[parameters.Length + 1];
            parameters.CopyTo(allParameters, 0);
            SqlParameter outParam = null;
            // Only long and int are handled. Any other T throws here, before anything is executed,
            // so no row is inserted.
            Type tp = typeof(T);
            if (tp == typeof(long))
            {
                outParam = new SqlParameter("@XXXSIParam", SqlDbType.BigInt);
            }
            else if (tp == typeof(int))
            {
                outParam = new SqlParameter("@XXXSIParam", SqlDbType.Int);
            }
            else
            {
                throw new NotImplementedException();
            }
            // If the insert generates no identity value, SCOPE_IDENTITY is NULL, the parameter
            // comes back as DBNull, and the cast below throws.
            outParam.Direction = ParameterDirection.Output;
            allParameters[parameters.Length] = outParam;

            ExecuteNonQuery(SQL, allParameters);

            // The unboxing works because a BigInt parameter comes back as long and an Int
            // parameter as int, matching the T chosen above.
            return (T)outParam.Value;
        }

        public void UpdateOrInsertTableRecord(string tableName, TableRecord record, TableColumn whereColumn)
        {
            UpdateOrInsertTableRecord(tableName, record, new TableColumn[] { whereColumn });
        }

        public void UpdateOrInsertTableRecord(string tableName, TableRecord record, TableColumn[] whereColumns)
        {
            var columns = TableColumnUtils.ExceptAutoGenerated(TableColumnUtils.GetTableColumns(record.ColumnsWithValues));

            SqlParameter[] where;
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("update [{0}] set ", tableName);
            sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsForUpdateString(columns.Except(whereColumns)));
            // The filters are built from the record's own values for the where columns. Their
            // parameters come back in where and are bound together with the record's parameters.
            sqlCommand.Append(string.Format(" where {0}",
                ColumnFilterUtils.BuildFilterExpression(
                ColumnFilterUtils.CreateColumnFilters(record.ColumnsWithValues, whereColumns),
                out where)));

            // @@rowcount and @@error are read in one statement directly after the update, so both
            // still describe it; any statement placed between them and the update would reset
            // them.
            sqlCommand.Append(" if (@@rowcount = 0 and @@error = 0)");

            sqlCommand.AppendFormat(" insert into [{0}]", tableName);
            sqlCommand.Append(" (");
            sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsString(columns));
            sqlCommand.Append(") values(");
            sqlCommand.Append(TableColumnUtils.GetConcatenatedValuesString(columns));
            sqlCommand.Append(")");

            string SQL = sqlCommand.ToString();
            SqlParameter[] parameters = TableColumnUtils.CreateSqlParameters
                (TableColumnUtils.ExceptAutoGenerated(record.ColumnsWithValues));

            ExecuteNonQuery(SQL, AllSqlParameters(parameters, where));
        }

        /// <summary>
        /// These overloads funnel into the array form. With no filter, the update applies to every
        /// row of the table.
        /// </summary>
        public void UpdateTable(string tableName, ColumnWithValue updateColumn)
        {
            UpdateTable(tableName, updateColumn, EmptyArray<ColumnFilter>.Instance);
        }
        public void UpdateTable(string tableName, ColumnWithValue updateColumn, ColumnFilter filter)
        {
            UpdateTable(tableName, updateColumn, new ColumnFilter[] { filter });
        }
        public void UpdateTable(string tableName, ColumnWithValue updateColumn, ColumnFilter[] filter)
        {
            UpdateTable(tableName, new ColumnWithValue[] { updateColumn }, filter);
        }
        public void UpdateTable(string tableName, ColumnWithValue[] updateColumns)
        {
            UpdateTable(tableName, updateColumns, EmptyArray<ColumnFilter>.Instance);
        }

        public void UpdateTable(string tableName, ColumnWithValue[] updateColumns, ColumnFilter filter)
        {
            UpdateTable(tableName, updateColumns, new ColumnFilter[] { filter });
        }

        public void UpdateTable(string tableName, ColumnWithValue[] updateColumns, ColumnFilter[] filter)
        {
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("update [{0}] set ", tableName);
            sqlCommand.Append(TableColumnUtils.GetConcatenatedColumnsForUpdateString(TableColumnUtils.GetTableColumns(updateColumns)));

            // Stays empty when there is no filter, so AllSqlParameters hands back the update
            // parameters unchanged.
            var where = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sqlCommand.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out where));
            }

            string SQL = sqlCommand.ToString();
            SqlParameter[] parameters = TableColumnUtils.CreateSqlParameters(updateColumns);

            ExecuteNonQuery(SQL, AllSqlParameters(parameters, where));
        }

        /// <summary>
        /// The Select overloads differ only in what they pass on. The select part is "*", one
        /// column's NameString or a joined column list, and the filter array is empty, single or as
        /// given. They pass null with OrderBy.Asc when no ordering is wanted; a null column adds no
        /// order clause, so Asc is then ignored.
        /// </summary>
        public IEnumerable<IDataRecord> Select(string tableName)
        {
            return SelectImpl(tableName, "*", EmptyArray<ColumnFilter>.Instance, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, ColumnFilter filter)
        {
            return SelectImpl(tableName, "*", new ColumnFilter[] { filter }, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, ColumnFilter[] filter)
        {
            return SelectImpl(tableName, "*", filter, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, "*", EmptyArray<ColumnFilter>.Instance, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, "*", new ColumnFilter[] { filter }, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, "*", filter, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn)
        {
            return SelectImpl(tableName, selectColumn.NameString, EmptyArray<ColumnFilter>.Instance, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter filter)
        {
            return SelectImpl(tableName, selectColumn.NameString, new ColumnFilter[] { filter }, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter[] filter)
        {
            return SelectImpl(tableName, selectColumn.NameString, filter, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, selectColumn.NameString, EmptyArray<ColumnFilter>.Instance, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, selectColumn.NameString, new ColumnFilter[] { filter }, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, selectColumn.NameString, filter, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns)
        {
            return SelectImpl(tableName, TableColumnUtils.GetConcatenatedColumnsString(selectColumns), EmptyArray<ColumnFilter>.Instance, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter filter)
        {
            return SelectImpl(tableName, TableColumnUtils.GetConcatenatedColumnsString(selectColumns), new ColumnFilter[] { filter }, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter[] filter)
        {
            return SelectImpl(tableName, TableColumnUtils.GetConcatenatedColumnsString(selectColumns), filter, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, TableColumnUtils.GetConcatenatedColumnsString(selectColumns), EmptyArray<ColumnFilter>.Instance, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, TableColumnUtils.GetConcatenatedColumnsString(selectColumns), new ColumnFilter[] { filter }, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl(tableName, TableColumnUtils.GetConcatenatedColumnsString(selectColumns), filter, orderByColumn, orderByType);
        }

        /// <summary>
        /// Builds only the select and where text. The row limit and ordering are added in
        /// GetQueryResult, and no SQL runs until the caller starts enumerating.
        /// </summary>
        IEnumerable<IDataRecord> SelectImpl(string tableName, string selectExpression, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("select {0} from [{1}]", selectExpression, tableName);

            var where = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sqlCommand.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out where));
            }

            return GetQueryResult(sqlCommand.ToString(), where, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter filter)
        {
            return GetFilteredQueryResultImpl(baseQuery, EmptyArray<SqlParameter>.Instance, new ColumnFilter[] { filter }, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl(baseQuery, EmptyArray<SqlParameter>.Instance, new ColumnFilter[] { filter }, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter)
        {
            return GetFilteredQueryResultImpl(baseQuery, sqlParams, new ColumnFilter[] { filter }, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl(baseQuery, sqlParams, new ColumnFilter[] { filter }, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter[] filter)
        {
            return GetFilteredQueryResultImpl(baseQuery, EmptyArray<SqlParameter>.Instance, filter, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl(baseQuery, EmptyArray<SqlParameter>.Instance, filter, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter)
        {
            return GetFilteredQueryResultImpl(baseQuery, sqlParams, filter, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl(baseQuery, sqlParams, filter, orderByColumn, orderByType);
        }

        /// <summary>
        /// With filters, the base query becomes a derived table named baseQuery, so filters refer
        /// to its output columns. The base query must therefore be valid inside FROM; SQL Server,
        /// for instance, allows no ORDER BY there without TOP. The base query's parameters come
        /// first in the combined array, the filter parameters after them.
        /// </summary>
        public IEnumerable<IDataRecord> GetFilteredQueryResultImpl(string baseQuery, SqlParameter[] baseQuerySqlParams, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            string sqlCommand = baseQuery;

            var where = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sqlCommand = string.Format("select * from ({0}) as baseQuery where {1}", baseQuery, ColumnFilterUtils.BuildFilterExpression(filter, out where));
            }
            var allParameters = AllSqlParameters(baseQuerySqlParams, where);

            return GetQueryResult(sqlCommand, allParameters, orderByColumn, orderByType);
        }

        public T SelectScalar<T>(string tableName, TableColumn selectColumn, ColumnFilter filter)
        {
            return SelectScalar<T>(tableName, selectColumn, new ColumnFilter[] { filter });
        }

        /// <summary>
        /// Returns the first column of the first row. No rows or a NULL value give default(T), and
        /// T must match the column's CLR type exactly because of the unboxing cast.
        /// </summary>
        public T SelectScalar<T>(string tableName, TableColumn selectColumn, ColumnFilter[] filter)
        {
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("select {0} from [{1}]", selectColumn.NameString, tableName);

            var where = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sqlCommand.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out where));
            }

            return GetScalarQueryResult<T>(sqlCommand.ToString(), where);
        }

        public int SelectCount(string tableName)
        {
            return SelectCount(tableName, EmptyArray<ColumnFilter>.Instance);
        }

        public int SelectCount(string tableName, ColumnFilter filter)
        {
            return SelectCount(tableName, new ColumnFilter[] { filter });
        }

        /// <summary>
        /// count(*) returns int, which matches GetScalarQueryResult&lt;int&gt;.
        /// </summary>
        public int SelectCount(string tableName, ColumnFilter[] filter)
        {
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("select count(*) from [{0}]", tableName);

            var where = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sqlCommand.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out where));
            }

            return GetScalarQueryResult<int>(sqlCommand.ToString(), where);
        }

        public int DeleteFrom(string tableName)
        {
            return DeleteFrom(tableName, EmptyArray<ColumnFilter>.Instance);
        }

        public int DeleteFrom(string tableName, ColumnFilter filter)
        {
            return DeleteFrom(tableName, new ColumnFilter[] { filter });
        }

        /// <summary>
        /// An empty filter array deletes every row; the return value is the number of rows deleted.
        /// </summary>
        public int DeleteFrom(string tableName, ColumnFilter[] filter)
        {
            var sqlCommand = new StringBuilder();
            sqlCommand.AppendFormat("delete from [{0}]", tableName);

            var where = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sqlCommand.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out where));
            }

            return ExecuteNonQuery(sqlCommand.ToString(), where);
        }

		public IEnumerable<IDataRecord> GetQueryResult(string query, SqlParameter[] parameters)
		{
            return GetQueryResult(query, parameters, null, OrderBy.Asc);
		}

        public IEnumerable<IDataRecord> GetQueryResult(string query, KeyValuePair<string, object>[] parameters)
        {
            return GetQueryResult(query, ToSqlParameters(parameters));
        }

        public IEnumerable<IDataRecord> GetQueryResult(string query)
        {
            return GetQueryResult(query, EmptyArray<SqlParameter>.Instance);
        }

        public IEnumerable<IDataRecord> GetQueryResult(string query, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetQueryResult(query, EmptyArray<SqlParameter>.Instance, orderByColumn, orderByType);
        }

        /// <summary>
        /// The order of these two steps matters. With a limit of 100 and ordering by Name desc, the
        /// text becomes "select top 100 * from (Q) as innerQuery order by Name desc". Because TOP
        /// and ORDER BY sit in the same select, the 100 rows are taken in that order. Without a
        /// limit, the order clause is simply appended to Q.
        /// </summary>
        public IEnumerable<IDataRecord> GetQueryResult(string query, SqlParameter[] parameters, TableColumn orderByColumn, OrderBy orderByType)
        {
            if (selectResultsLimit > 0)
            {
                query = string.Format("select top {0} * from ({1}) as innerQuery", selectResultsLimit, query);
            }

            if (orderByColumn != null)
            {
                query += string.Format(" order by {0} {1}", orderByColumn.NameString, (orderByType == OrderBy.Asc ? "asc" : "desc"));
            }

            // As an iterator, this method does nothing until enumeration starts. The command and
            // reader stay open until the sequence is fully read or its enumerator is disposed.
            // While the reader is open, other commands on this connection fail unless the
            // connection string enables MARS.
            using (var command = CreateCommand(query, parameters))
            {
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The same reader object is yielded for every row, so values must be
                            // read before moving on. Collecting the records in a list leaves every
                            // entry pointing at the reader, not at a copy of its row.
                            yield return reader;
                        }
                    }
                }
                finally
                {
                    // A SqlParameter can belong to only one command's collection. Clearing
                    // detaches the caller's parameter objects so the same arrays can be used for
                    // another command, and finally makes this happen even when enumeration stops
                    // early.
                    command.Parameters.Clear();
                }
            }
        }

        public IEnumerable<IDataRecord> GetQueryResult(string query, KeyValuePair<string, object>[] parameters, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetQueryResult(query, ToSqlParameters(parameters), orderByColumn, orderByType);
        }

        /// <summary>
        /// ExecuteScalar gives null when there are no rows and DBNull for a NULL value; both become
        /// default(T). Otherwise the cast is an unboxing, so T must be the exact type returned:
        /// count(*) needs int, and GetScalarQueryResult&lt;long&gt; on it throws.
        /// </summary>
        public T GetScalarQueryResult<T>(string query, SqlParameter[] parameters)
        {
            using (var command = CreateCommand(query, parameters))
            {
                object res = command.ExecuteScalar();
                // Detaches the parameters so their objects can be added to another command later.
                command.Parameters.Clear();
                return res != null && res != DBNull.Value ? (T)res : default(T);
            }
        }

        public T GetScalarQueryResult<T>(string query, KeyValuePair<string, object>[] parameters)
        {
            return GetScalarQueryResult<T>(query, ToSqlParameters(parameters));
        }

        public T GetScalarQueryResult<T>(string query)
        {
            return GetScalarQueryResult<T>(query, EmptyArray<SqlParameter>.Instance);
        }

        /// <summary>
        /// Returns the rows affected as reported by SqlClient, which is -1 for statements such as
        /// create or drop table.
        /// </summary>
        public int ExecuteNonQuery(string query, SqlParameter[] parameters)
        {
            using (var command = CreateCommand(query, parameters))
            {
                var res = command.ExecuteNonQuery();
                command.Parameters.Clear();
                log.Debug("rows affected: {0}", res);
                return res;
            }
        }

        public int ExecuteNonQuery(string query, KeyValuePair<string, object>[] parameters)
        {
            return ExecuteNonQuery(query, ToSqlParameters(parameters));
        }

        public int ExecuteNonQuery(string query)
        {
            return ExecuteNonQuery(query, EmptyArray<SqlParameter>.Instance);
        }

        /// <summary>
        /// Only the connection is disposed; a transaction object still held by a caller is not
        /// touched here.
        /// </summary>
        public void Dispose()
        {
            connection.Dispose();
        }

        private SqlCommand CreateCommand(string commandText)
        {
            return CreateCommand(commandText, EmptyArray<SqlParameter>.Instance);
        }

        /// <summary>
        /// Each pair becomes a parameter named by its key, with the SQL type inferred from the
        /// value; pass DBNull.Value rather than null for SQL NULL. An empty input returns the
        /// shared empty array.
        /// </summary>
        SqlParameter[] ToSqlParameters(KeyValuePair<string, object>[] parameters)
        {
            SqlParameter[] result = EmptyArray<SqlParameter>.Instance;
            if (parameters.Length > 0)
            {
                result = new SqlParameter[parameters.Length];
                int i = 0;
                foreach(var p in parameters)
                    result[i++] = new SqlParameter(p.Key, p.Value);
            }
            return result;
        }

        /// <summary>
        /// When one side is empty, the other array is returned as it is, not copied. Otherwise a
        /// new array holds first and then second; for example, 2 and 3 parameters give 5, with the
        /// second set starting at index 2.
        /// </summary>
        SqlParameter[] AllSqlParameters(SqlParameter[] first, SqlParameter[] second)
        {
            if (first.Length == 0)
                return second;
            if (second.Length == 0)
                return first;

            var allParameters = new SqlParameter[first.Length + second.Length];
            first.CopyTo(allParameters, 0);
            second.CopyTo(allParameters, first.Length);
            return allParameters;
        }

        private SqlCommand CreateCommand(string commandText, SqlParameter[] parameters)
        {
            // Text and values are formatted only when debug logging is on.
            if (log.IsDebugEnabled)
            {
                log.Debug("commandText: {0}", commandText);
                if (parameters.Length > 0)
                {
                    log.Debug("parameters:");
                    foreach(var p in parameters)
                        log.Debug("{0}:{1}", p.ParameterName, p.Value);
                }
            }

            SqlCommand command = connection.CreateCommand();
            command.CommandText = commandText;
            command.CommandTimeout = commandsTimeout;
            command.Parameters.AddRange(parameters);

            // SqlClient rejects a command on a connection with a pending local transaction unless
            // the command's Transaction is set, so every command is enlisted in the current one.
            if (currentTransaction != null)
            {
                command.Transaction = currentTransaction.InnerTransaction;
            }
            return command;
        }

        /// <summary>
        /// A transaction that is already open is reused and left for its owner to commit. Otherwise
        /// a new one is begun here. If action throws, Commit is skipped: disposing the
        /// SqlTransaction rolls it back, and QcDbTransaction.Dispose frees the slot.
        /// </summary>
        void ExecuteInTransacion(Action action)
        {
            bool isInTransaction = !(currentTransaction == null);

            if (isInTransaction)
            {
                action();
            }
            else
            {
                using (var transaction = BeginTransaction())
                {
                    action();
                    transaction.Commit();
                }
            }
        }
    }
}
