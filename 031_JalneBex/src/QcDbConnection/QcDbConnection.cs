/*
 * Wraps one SqlConnection and turns table descriptions, records and column filters into SQL Server
 * statements, so callers can create, drop, insert, upsert, update, select, count and delete
 * without writing SQL. Statements built here go through CreateCommand, which applies the shared
 * command timeout and attaches the single open transaction, if any. They then run through the
 * GetQueryResult, GetScalarQueryResult or ExecuteNonQuery families. Most overloads only wrap a
 * single filter or column into an array, or fill in defaults, before reaching one implementation.
 * BeginTransaction stores the transaction in currentTransaction, and only disposing the nested
 * QcDbTransaction clears it again, so at most one transaction exists at a time. Value parameters
 * from TableColumnUtils and filter parameters from ColumnFilterUtils are merged by
 * AllSqlParameters before a statement runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using JalneBex.Common;
using JalneBex.QcProjects.BulkInsert;
using JalneBex.QcProjects.Tables;

namespace JalneBex.QcDbConnection
{
	/// <summary>
	/// Dispose disposes the wrapped connection, so that connection's lifetime ends with this
	/// object.
	/// </summary>
	internal class QcDbConnection : IQcDbConnection
	{
        #region Fields

        /// <summary>
        /// The constructor does not open this connection or check its state, so callers open it
        /// before running any command.
        /// </summary>
        private readonly SqlConnection connection;
        /// <summary>
        /// Holds the one open transaction, or null. It is set by BeginTransaction and cleared only
        /// by QcDbTransaction.Dispose. Commit or Rollback alone leave it set, so it is still
        /// attached to later commands until the transaction is disposed.
        /// </summary>
        private QcDbTransaction currentTransaction = null;

        /// <summary>
        /// Copied into SqlCommand.CommandTimeout, counted in seconds, each time CreateCommand
        /// builds a command. A change affects only commands created afterwards, and bulk inserters
        /// never read it.
        /// </summary>
        private int commandsTimeout = 6000;
        /// <summary>
        /// A value above zero makes GetQueryResult wrap reader queries in select top N. Zero or
        /// below leaves them unlimited. Scalar, count and non-query calls ignore it.
        /// </summary>
        private int selectResultsLimit = -1;
        // no limit

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Only stores the connection; nothing is sent to the server here.
        /// </summary>
        public QcDbConnection(SqlConnection connection)
        {
            this.connection = connection;
        }

        public int CommandsTimeout
        {
            get { return commandsTimeout; }
            set { commandsTimeout = value; }
        }

		/// <summary>
		/// Read when a GetQueryResult enumeration starts, not when the method is called, because
		/// that method is lazy.
		/// </summary>
		public int SelectResultsLimit
        {
            get { return selectResultsLimit; }
            set { selectResultsLimit = value; }
        }

        /// <summary>
        /// Mirrors the wrapped connection's state, so callers can check whether it is open.
        /// </summary>
        public ConnectionState State
        {
            get { return connection.State; }
        }


        #region - Transactions and locks -

        /// <summary>
        /// Uses the connection's default isolation level. It throws if a transaction is still set,
        /// even one already committed but not yet disposed.
        /// </summary>
        public IQcDbTransaction BeginTransaction ()
        {
            if (currentTransaction != null)
                throw new InvalidOperationException ("Parallel transactions are not supported.");

            // Stored before returning, so every command that CreateCommand builds from now on
            // joins this transaction.
            currentTransaction = new QcDbTransaction (this, connection.BeginTransaction ());
            return currentTransaction;
        }
        
        /// <summary>
        /// Same as the overload above, but passes the requested isolation level to
        /// SqlConnection.BeginTransaction.
        /// </summary>
        public IQcDbTransaction BeginTransaction (IsolationLevel iso)
        {
            if (currentTransaction != null)
                throw new InvalidOperationException("Parallel transactions are not supported.");

            currentTransaction = new QcDbTransaction(this, connection.BeginTransaction (iso));
            return currentTransaction;
        }

        /// <summary>
        /// Null when no transaction is open on this wrapper.
        /// </summary>
        public IQcDbTransaction CurrentTransaction
        {
            get { return currentTransaction; }
        }

        /// <summary>
        /// The SetLock overloads chain down to the five-argument one, filling in Exclusive mode,
        /// Session owner and a timeout of -1. That timeout is passed on unchanged to
        /// DbApplicationLock.
        /// </summary>
        public IQcDbLock SetLock (string lockName)
        {
            return SetLock (lockName, DbLockMode.Exclusive);
        }
        
        public IQcDbLock SetLock (string lockName, DbLockMode mode)
        {
            return SetLock (lockName, mode, DbLockOwner.Session);
        }

        public IQcDbLock SetLock (string lockName, DbLockMode mode, int timeout)
        {
            return SetLock (lockName, mode, DbLockOwner.Session, timeout);
        }

        public IQcDbLock SetLock (string lockName, DbLockMode mode, DbLockOwner owner)
        {
            return SetLock (lockName, mode, owner, -1);
        }

        /// <summary>
        /// Builds the lock and acquires it. On failure it logs, disposes the lock object, and
        /// rethrows with throw; so the original exception and stack trace reach the caller. A
        /// successful lock is returned to the caller, who disposes it.
        /// </summary>
        public IQcDbLock SetLock (string lockName, DbLockMode mode, DbLockOwner owner, int timeout)
        {
            var dbLock = new DbApplicationLock (this, lockName, mode, owner, timeout);
            try 
			{
			    dbLock.SetLock ();
                return dbLock;
			} 
			catch (Exception e) 
			{
				log.ErrorException ("Set lock failed!", e);
                dbLock.Dispose ();
                throw;
			}

        }

        #endregion

        #region - Richer methods -

        #region - CRUD object(-s) -

        /// <summary>
        /// Uses SqlBulkCopyOptions.Default.
        /// </summary>
        public IBulkInsert<T> CreateBulkInserter<T> (StorageTable destinationTable, Converter<T, TableRecord> recordCreator)
        {
            return CreateBulkInserter (destinationTable, recordCreator, SqlBulkCopyOptions.Default);
        }

        public IBulkInsert<T> CreateBulkInserter<T> (StorageTable destinationTable, Converter<T, TableRecord> recordCreator,
            SqlBulkCopyOptions copyOptions)
        {
            // Bulk copy does not go through CreateCommand, so the inner transaction has to be
            // handed over here. It is captured once, so an inserter created before
            // BeginTransaction stays outside any transaction begun later.
            var innerTransaction = currentTransaction != null 
                ? currentTransaction.InnerTransaction
                : null;

            return new SqlBulkInsert<T> (connection, copyOptions,
                innerTransaction, destinationTable, recordCreator);
        }

        /// <summary>
        /// Creates the table, then its indexes, then its foreign keys, in that order, because
        /// indexes and constraints need the table to exist. When no transaction is open, all of
        /// these statements run in one transaction of their own, so they succeed or fail together.
        /// </summary>
        public void CreateTable (string tableName, TableColumnCollection columns, IList<TableColumn> primaryKeyColumns, 
            IList<TableIndex> indexes, IList<TableForeignKey> foreignKeys)
        {
            // If the caller already has a transaction open, these statements join it, and
            // committing is left to the caller.
            ExecuteInTransacion (() =>
            {
                var sb = new StringBuilder();

                sb.AppendFormat ("create table [{0}]", tableName);
                sb.Append(" (");
                sb.Append (TableColumnUtils.GetConcatenatedColumnsWithDataTypeString (columns));
                // An empty key list leaves the constraint out. Otherwise the constraint is named
                // PK_<table> and placed after the columns inside the same parentheses. Example:
                // table Orders with key column Id gives create table [Orders] (<columns>
                // CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED (<Id>)).
                if (primaryKeyColumns.Count != 0)
                {
                    sb.AppendFormat(" CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED (", tableName);
                    sb.Append(TableColumnUtils.GetConcatenatedColumnsString (primaryKeyColumns));
                    sb.Append(")");
                }
                // Closes the parenthesis opened after the table name.
                sb.Append(")");

                ExecuteNonQuery(sb.ToString());

                // Each index is created as a separate statement. Note that the format arguments
                // are swapped: {1} is the index name and {0} the table name.
                foreach (TableIndex index in indexes)
                {
                    var indexSb = new StringBuilder();
                    indexSb.AppendFormat("create index [{1}] on [{0}]", tableName, index.Name);
                    indexSb.Append(" (");
                    indexSb.Append(TableColumnUtils.GetConcatenatedColumnsString(index.Columns));
                    indexSb.Append(")");
                    ExecuteNonQuery(indexSb.ToString());
                }

                // The constraint is named FK_<table>_<referenced table>. Example: Orders
                // referencing Customers gives FK_Orders_Customers, so a second key from Orders to
                // Customers would get the same name. The ON DELETE action text is taken as given
                // from the foreign key.
                foreach (TableForeignKey fk in foreignKeys)
                {
                    string query = string.Format
                        ("ALTER TABLE [{0}] ADD CONSTRAINT [FK_{0}_{2}] FOREIGN KEY({1}) REFERENCES [{2}] ({3}) ON DELETE {4}",
                            tableName, TableColumnUtils.GetConcatenatedColumnsString (fk.FKColumns),
                            fk.PKTableName, TableColumnUtils.GetConcatenatedColumnsString (fk.PKColumns),
                            fk.OnDeleteActionString);

                    ExecuteNonQuery (query);
                }
            });
        }

        /// <summary>
        /// Creates the table with no primary key, indexes or foreign keys.
        /// </summary>
        public void CreateTable(string tableName, TableColumnCollection columns)
        {
            CreateTable (tableName, columns, EmptyArray<TableColumn>.Instance,
                EmptyArray<TableIndex>.Instance,
                EmptyArray<TableForeignKey>.Instance);
        }

        /// <summary>
        /// Takes every part of the definition from the StorageTable description.
        /// </summary>
        public void CreateTable (StorageTable table)
        {
            CreateTable (table.TableName, table.Columns, table.PrimaryKeyColumns, table.Indexes, table.ForeignKeys);
        }

        /// <summary>
        /// OBJECT_ID returns NULL for an unknown name, so no sysobjects row matches and the count
        /// is 0. Type U limits the check to user tables, so a view with the same name also gives
        /// false.
        /// </summary>
        public bool IsTableExists (string tableName)
        {
            int count = GetScalarQueryResult<int> (
                string.Format ("select count(*) from sysobjects where id = OBJECT_ID(N'[{0}]') and type in (N'U')", tableName));
            return count != 0;
        }

        public bool IsTableExists (StorageTable table)
        {
            return IsTableExists (table.TableName);
        }

        /// <summary>
        /// The if exists guard means a missing table is not an error. This runs as a single
        /// statement and does not open its own transaction.
        /// </summary>
        public void DropTable (string tableName)
        {
            ExecuteNonQuery (string.Format ("if exists (select * from sysobjects where id = OBJECT_ID(N'[{0}]') and type in (N'U')) drop table [{0}]", 
                tableName));
        }

        public void DropTable (StorageTable table)
        {
            DropTable (table.TableName);
        }

        public void InsertTableRecord (string tableName, TableRecord record)
        {
            var tableColumns = TableColumnUtils.GetTableColumns (record.ColumnsWithValues);
            var insertableTableColumns = TableColumnUtils.ExceptAutoGenerated (tableColumns);

            var sb = new StringBuilder();
            sb.AppendFormat ("insert into [{0}]", tableName);
            sb.Append(" (");
            sb.Append (TableColumnUtils.GetConcatenatedColumnsString (insertableTableColumns));
            sb.Append(") values(");
            sb.Append (TableColumnUtils.GetConcatenatedValuesString (insertableTableColumns));
            sb.Append(")");

			string insertSql = sb.ToString();
			SqlParameter[] sqlParams = TableColumnUtils.CreateSqlParameters (TableColumnUtils.ExceptAutoGenerated (record.ColumnsWithValues));
			ExecuteNonQuery (insertSql, sqlParams);
        }

        /// <summary>
        /// Same insert as InsertTableRecord, plus SCOPE_IDENTITY() copied into an output parameter
        /// within the same batch. The value therefore belongs to this insert and not to inserts
        /// made by triggers.
        /// </summary>
        public T InsertTableRecordReturnScopeIdentity<T> (string tableName, TableRecord record)
        {
            var tableColumns = TableColumnUtils.GetTableColumns (record.ColumnsWithValues);
            var insertableTableColumns = TableColumnUtils.ExceptAutoGenerated (tableColumns);

            var sb = new StringBuilder();
            sb.AppendFormat ("insert into [{0}]", tableName);
            sb.Append(" (");
            sb.Append (TableColumnUtils.GetConcatenatedColumnsString (insertableTableColumns));
            sb.Append(") values(");
            sb.Append (TableColumnUtils.GetConcatenatedValuesString (insertableTableColumns));
            sb.Append("); set @XXXSIParam=SCOPE_IDENTITY();");

            string insertSql = sb.ToString();
            SqlParameter[] sqlParams = TableColumnUtils.CreateSqlParameters (TableColumnUtils.ExceptAutoGenerated (record.ColumnsWithValues));

            // The output parameter goes into the extra last slot, after the copied value
            // parameters.
            var scopeIdentParam = new SqlParameter[sqlParams.Length + 1];
            sqlParams.CopyTo (scopeIdentParam, 0);

            SqlParameter scopeIdentity = null;

            // Only int and long are supported. Any other T throws before the statement runs, so
            // nothing is inserted.
            var t = typeof(T);
            if (t == typeof(long)) 
            {
                // BigInt maps to a boxed long after execution, which is why the cast to T can
                // unbox it directly.
                scopeIdentity = new SqlParameter ("@XXXSIParam", SqlDbType.BigInt);
            }
            else if (t == typeof(int)) 
            {
                scopeIdentity = new SqlParameter ("@XXXSIParam", SqlDbType.Int);
            }
            else 
            {
                throw new NotImplementedException ();
            }

            // Without Output direction the server would never write the value back into the
            // parameter.
            scopeIdentity.Direction = ParameterDirection.Output;
            
            scopeIdentParam[sqlParams.Length] = scopeIdentity;

            ExecuteNonQuery (insertSql, scopeIdentParam);

            // If the table has no identity column, SCOPE_IDENTITY() is NULL. The parameter then
            // holds DBNull.Value, and this cast throws InvalidCastException.
            return (T) scopeIdentity.Value;
        }

        /// <summary>
        /// Wraps the single key column into an array.
        /// </summary>
        public void UpdateOrInsertTableRecord (string tableName, TableRecord record, TableColumn whereColumn)
        {
            UpdateOrInsertTableRecord (tableName, record, new[] { whereColumn });
        }

        public void UpdateOrInsertTableRecord (string tableName, TableRecord record, TableColumn[] whereColumns)
        {
            var tableColumns = TableColumnUtils.GetTableColumns (record.ColumnsWithValues);
            var insertableTableColumns = TableColumnUtils.ExceptAutoGenerated (tableColumns);

            var sb = new StringBuilder();
            sb.AppendFormat("update [{0}] set ", tableName);
            // Except removes the where columns using TableColumn equality, so only non-key,
            // non-generated columns are assigned.
            sb.Append(TableColumnUtils.GetConcatenatedColumnsForUpdateString (insertableTableColumns.Except (whereColumns)));

            SqlParameter[] filters;
            // The filter values come from the record's own values for the where columns. The out
            // array holds the filter parameters that are merged below.
            sb.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression 
                (ColumnFilterUtils.CreateColumnFilters (record.ColumnsWithValues, whereColumns), out filters));
            // @@rowcount is read straight after the update. A nonzero @@error means the update
            // failed, and then no insert is attempted.
            sb.Append(" if (@@rowcount = 0 and @@error = 0)");
            sb.AppendFormat(" insert into [{0}]", tableName);
            sb.Append(" (");
            sb.Append(TableColumnUtils.GetConcatenatedColumnsString(insertableTableColumns));
            sb.Append(") values(");
            sb.Append(TableColumnUtils.GetConcatenatedValuesString(insertableTableColumns));
            sb.Append(")");

			string upsertSql = sb.ToString();
            // The value parameters come first and the filter parameters after them, in one array
            // for the whole batch.
            SqlParameter[] sqlParams = AllSqlParameters (TableColumnUtils.CreateSqlParameters (TableColumnUtils.ExceptAutoGenerated (record.ColumnsWithValues)), filters);
			ExecuteNonQuery (upsertSql, sqlParams);
        }


        /// <summary>
        /// The UpdateTable overloads wrap single columns or filters into arrays. With no filter,
        /// every row of the table is updated.
        /// </summary>
        public void UpdateTable (string tableName, ColumnWithValue updateColumn)
        {
            UpdateTable (tableName, updateColumn, EmptyArray<ColumnFilter>.Instance);
        }

        public void UpdateTable (string tableName, ColumnWithValue updateColumn, ColumnFilter filter)
        {
            UpdateTable (tableName, updateColumn, new [] { filter });
        }

        public void UpdateTable (string tableName, ColumnWithValue updateColumn, ColumnFilter[] filter)
        {
            UpdateTable (tableName, new[] { updateColumn }, filter);
        }

        public void UpdateTable (string tableName, ColumnWithValue[] updateColumns)
        {
            UpdateTable (tableName, updateColumns, EmptyArray<ColumnFilter>.Instance);
        }

        public void UpdateTable (string tableName, ColumnWithValue[] updateColumns, ColumnFilter filter)
        {
            UpdateTable (tableName, updateColumns, new [] { filter });
        }

		/// <summary>
		/// Builds update [table] set &lt;assignments&gt; with an optional where clause. The value
		/// parameters are followed by the filter parameters, and the result is the affected-row
		/// count, which is not returned here.
		/// </summary>
		public void UpdateTable (string tableName, ColumnWithValue[] updateColumns, ColumnFilter[] filter)
		{
            var sb = new StringBuilder();
			sb.AppendFormat ("update [{0}] set ", tableName);
            sb.Append (TableColumnUtils.GetConcatenatedColumnsForUpdateString (TableColumnUtils.GetTableColumns (updateColumns)));

			SqlParameter[] sqlParams = EmptyArray<SqlParameter>.Instance;
            // An empty filter array adds no where clause, so the update reaches all rows.
            if (filter.Length > 0)
            {
                sb.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out sqlParams));
            }

			string query = sb.ToString ();
            SqlParameter[] allSqlParams = AllSqlParameters (TableColumnUtils.CreateSqlParameters (updateColumns), sqlParams);
            ExecuteNonQuery (query, allSqlParams);
		}

        /// <summary>
        /// The Select overloads choose a select expression, then pass it to SelectImpl: * when no
        /// column is given, one column name, or a concatenated column list. With a null order
        /// column, OrderBy.Asc is ignored.
        /// </summary>
        public IEnumerable<IDataRecord> Select (string tableName)
        {
            return SelectImpl (tableName, "*", EmptyArray<ColumnFilter>.Instance, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> Select (string tableName, ColumnFilter filter)
        {
            return SelectImpl (tableName, "*", new[] { filter }, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> Select (string tableName, ColumnFilter[] filter)
        {
            return SelectImpl (tableName, "*", filter, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> Select (string tableName, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, "*", EmptyArray<ColumnFilter>.Instance, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> Select (string tableName, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, "*", new[] { filter }, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> Select (string tableName, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, "*", filter, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select (string tableName, TableColumn selectColumn)
        {
            return SelectImpl (tableName, selectColumn.NameString, EmptyArray<ColumnFilter>.Instance, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn selectColumn, ColumnFilter filter)
        {
            return SelectImpl (tableName, selectColumn.NameString, new[] { filter }, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn selectColumn, ColumnFilter[] filter)
        {
            return SelectImpl (tableName, selectColumn.NameString, filter, null, OrderBy.Asc);
        }
        
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn selectColumn, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, selectColumn.NameString, EmptyArray<ColumnFilter>.Instance, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn selectColumn, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, selectColumn.NameString, new[] { filter }, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn selectColumn, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, selectColumn.NameString, filter, orderByColumn, orderByType);
        }

        public IEnumerable<IDataRecord> Select (string tableName, TableColumn[] selectColumns)
        {
            return SelectImpl (tableName, TableColumnUtils.GetConcatenatedColumnsString (selectColumns),
                EmptyArray<ColumnFilter>.Instance, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn[] selectColumns, ColumnFilter filter)
        {
            return SelectImpl (tableName, TableColumnUtils.GetConcatenatedColumnsString (selectColumns),
                new[] { filter }, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn[] selectColumns, ColumnFilter[] filter)
        {
            return SelectImpl (tableName, TableColumnUtils.GetConcatenatedColumnsString (selectColumns), 
                filter, null, OrderBy.Asc);
        }
        
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn[] selectColumns, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, TableColumnUtils.GetConcatenatedColumnsString (selectColumns),
                EmptyArray<ColumnFilter>.Instance, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn[] selectColumns, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, TableColumnUtils.GetConcatenatedColumnsString (selectColumns),
                new[] { filter }, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> Select (string tableName, TableColumn[] selectColumns, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return SelectImpl (tableName, TableColumnUtils.GetConcatenatedColumnsString (selectColumns), 
                filter, orderByColumn, orderByType);
        }

        /// <summary>
        /// Builds select &lt;expression&gt; from [table] plus an optional where clause, then
        /// returns GetQueryResult's lazy sequence. The query runs only when the sequence is
        /// enumerated.
        /// </summary>
        private IEnumerable<IDataRecord> SelectImpl (string tableName, string selectExpression, ColumnFilter[] filter,
            TableColumn orderByColumn, OrderBy orderByType)
        {
            var sb = new StringBuilder();
            sb.AppendFormat ("select {0} from [{1}]", selectExpression, tableName);

            SqlParameter[] sqlParams = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sb.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression (filter, out sqlParams));
            }

            return GetQueryResult (sb.ToString(), sqlParams, orderByColumn, orderByType);
        }


        /// <summary>
        /// The GetFilteredQueryResult overloads default the base parameters to none and wrap single
        /// filters into arrays.
        /// </summary>
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, ColumnFilter filter)
        {
            return GetFilteredQueryResultImpl (baseQuery, EmptyArray<SqlParameter>.Instance, new[] { filter }, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl (baseQuery, EmptyArray<SqlParameter>.Instance, new[] { filter }, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter)
        {
            return GetFilteredQueryResultImpl (baseQuery, sqlParams, new[] { filter }, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl (baseQuery, sqlParams, new[] { filter }, orderByColumn, orderByType);
        }
        
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, ColumnFilter[] filter)
        {
            return GetFilteredQueryResultImpl (baseQuery, EmptyArray<SqlParameter>.Instance, filter, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl (baseQuery, EmptyArray<SqlParameter>.Instance, filter, orderByColumn, orderByType);
        }
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter)
        {
            return GetFilteredQueryResultImpl (baseQuery, sqlParams, filter, null, OrderBy.Asc);
        }
        public IEnumerable<IDataRecord> GetFilteredQueryResult (string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            return GetFilteredQueryResultImpl (baseQuery, sqlParams, filter, orderByColumn, orderByType);
        }

        /// <summary>
        /// With filters, the base query becomes a derived table named baseQuery, and the filter
        /// applies to its output columns. The base query must then be valid as a SQL Server derived
        /// table, for example with every column named. Without filters, it runs unchanged. Base
        /// parameters come before filter parameters.
        /// </summary>
        public IEnumerable<IDataRecord> GetFilteredQueryResultImpl (string baseQuery, SqlParameter[] baseQuerySqlParams, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType)
        {
            var query = baseQuery;
            SqlParameter[] sqlParams = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                query = string.Format ("select * from ({0}) as baseQuery where {1}", baseQuery
                    , ColumnFilterUtils.BuildFilterExpression(filter, out sqlParams));
            }
            SqlParameter[] allSqlParams = AllSqlParameters (baseQuerySqlParams, sqlParams);
            return GetQueryResult (query, allSqlParams, orderByColumn, orderByType);
        }

        #endregion

        #region - Statistics -

        /// <summary>
        /// Wraps the single filter into an array.
        /// </summary>
        public T SelectScalar<T> (string tableName, TableColumn selectColumn, ColumnFilter filter)
        {
            return SelectScalar<T> (tableName, selectColumn, new [] { filter });
        }

        /// <summary>
        /// ExecuteScalar yields only the first column of the first row. No rows or a NULL value
        /// gives default(T). The result limit does not apply here.
        /// </summary>
        public T SelectScalar<T> (string tableName, TableColumn selectColumn, ColumnFilter[] filter)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("select {0} from [{1}]", selectColumn.NameString, tableName);

			SqlParameter[] sqlParams = EmptyArray<SqlParameter>.Instance;
			if (filter.Length > 0)
			{
                sb.AppendFormat (" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out sqlParams));
			}

            return GetScalarQueryResult<T> (sb.ToString (), sqlParams);
        }

        /// <summary>
        /// With no filter, counts every row in the table.
        /// </summary>
        public int SelectCount(string tableName)
        {
            return SelectCount(tableName, EmptyArray<ColumnFilter>.Instance);
        }

        public int SelectCount(string tableName, ColumnFilter filter)
        {
            return SelectCount(tableName, new[] { filter });
        }

        /// <summary>
        /// count(*) comes back as int, matching the GetScalarQueryResult&lt;int&gt; unboxing.
        /// </summary>
        public int SelectCount(string tableName, ColumnFilter[] filter)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("select count(*) from [{0}]", tableName);

            SqlParameter[] sqlParams = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sb.AppendFormat(" where {0}", ColumnFilterUtils.BuildFilterExpression(filter, out sqlParams));
            }

            return GetScalarQueryResult<int>(sb.ToString(), sqlParams);
        }

        #endregion

        /// <summary>
        /// With no filter, deletes every row. Returns the number of rows deleted.
        /// </summary>
        public int DeleteFrom (string tableName)
        {
            return DeleteFrom (tableName, EmptyArray<ColumnFilter>.Instance);
        }

        public int DeleteFrom (string tableName, ColumnFilter filter)
        {
            return DeleteFrom (tableName, new[] { filter });
        }

        /// <summary>
        /// Because of params, DeleteFrom(name) binds to the no-filter overload above, and further
        /// filters are combined into one where clause.
        /// </summary>
        public int DeleteFrom (string tableName, params ColumnFilter[] filter)
        {
            var sb = new StringBuilder();
            sb.AppendFormat ("delete from [{0}]", tableName);

            SqlParameter[] sqlParams = EmptyArray<SqlParameter>.Instance;
            if (filter.Length > 0)
            {
                sb.AppendFormat (" where {0}", ColumnFilterUtils.BuildFilterExpression (filter, out sqlParams));
            }

            return ExecuteNonQuery (sb.ToString (), sqlParams);
        }

        #endregion

		#region Core method: query execution
		
        /// <summary>
        /// These overloads default to no parameters and no ordering, or convert name/value pairs
        /// through ToSqlParameters.
        /// </summary>
        public IEnumerable<IDataRecord> GetQueryResult (string query, SqlParameter[] parameters)
        {
            return GetQueryResult (query, parameters, null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> GetQueryResult (string query, KeyValuePair<string, object>[] parameters)
        {
            return GetQueryResult (query, ToSqlParameters (parameters), null, OrderBy.Asc);
        }

        public IEnumerable<IDataRecord> GetQueryResult (string query)
        {
            return GetQueryResult (query, EmptyArray<SqlParameter>.Instance, null, OrderBy.Asc);
        }


		public IEnumerable<IDataRecord> GetQueryResult (string query, TableColumn orderByColumn, OrderBy orderByType)
		{
            return GetQueryResult(query, EmptyArray<SqlParameter>.Instance, orderByColumn, orderByType);
		}

        /// <summary>
        /// This is a lazy iterator, so nothing runs until enumeration starts. selectResultsLimit
        /// and currentTransaction are read at that moment. Each yielded record is the same live
        /// reader, valid only until the next step, so callers copy values before advancing. The
        /// reader keeps the connection busy until enumeration ends, unless MARS is enabled.
        /// </summary>
        public IEnumerable<IDataRecord> GetQueryResult (string query, SqlParameter[] parameters, TableColumn orderByColumn, OrderBy orderByType)
		{

            // Example: a limit of 100 on select * from [T] gives select top 100 * from (select *
            // from [T]) as innerQuery.
            if (selectResultsLimit > 0)
            {
                query = string.Format("select top {0} * from ({1}) as innerQuery", selectResultsLimit, query);
            }

            // The order by is appended after any wrapping, so it belongs to the outermost select.
            // Combined with top, it decides which rows are kept. The column must be visible in
            // that outer query.
            if (orderByColumn != null)
            {
                query += string.Format(" order by {0} {1}", orderByColumn.NameString, orderByType == OrderBy.Asc ? "asc" : "desc");
            }

			// The command and reader are disposed when the loop ends or the caller disposes the
			// enumerator, as foreach does, including after an early break.
			using (var cmd = CreateCommand (query, parameters))
            using (var reader = cmd.ExecuteReader ())
            {
                while (reader.Read ())
                {
                    yield return reader;
                }
            }
        }

			
		public IEnumerable<IDataRecord> GetQueryResult (string query, KeyValuePair<string, object>[] parameters, TableColumn orderByColumn, OrderBy orderByType)
		{
            return GetQueryResult (query, ToSqlParameters (parameters), orderByColumn, orderByType);
		}


        /// <summary>
        /// ExecuteScalar returns null for no rows and DBNull.Value for SQL NULL, and both map to
        /// default(T). Otherwise the cast unboxes, so T must match the exact CLR type. For example,
        /// a bigint column read as int throws InvalidCastException.
        /// </summary>
        public T GetScalarQueryResult<T> (string query, SqlParameter[] parameters)
        {
            using (var cmd = CreateCommand (query, parameters))
            {
                var scalarResult = cmd.ExecuteScalar();

                return scalarResult != null && scalarResult != DBNull.Value ? (T) scalarResult : default (T);
            }
        }

        public T GetScalarQueryResult<T> (string query, params KeyValuePair<string, object>[] parameters)
        {
            return GetScalarQueryResult<T> (query, ToSqlParameters (parameters));
        }

        public T GetScalarQueryResult<T> (string query)
        {
            return GetScalarQueryResult<T> (query, EmptyArray<SqlParameter>.Instance);
        }


        /// <summary>
        /// Returns SqlCommand.ExecuteNonQuery's row count and logs it at debug level.
        /// </summary>
        public int ExecuteNonQuery (string query, SqlParameter[] parameters)
        {
            using (var cmd = CreateCommand (query, parameters))
            {
                var result = cmd.ExecuteNonQuery();
                log.Debug ("rows affected: {0}", result);
                
                return result;
            }
        }

        public int ExecuteNonQuery (string query, params KeyValuePair<string, object>[] parameters)
        {
            return ExecuteNonQuery (query, ToSqlParameters (parameters));
        }

        public int ExecuteNonQuery (string query)
        {
            return ExecuteNonQuery (query, EmptyArray<SqlParameter>.Instance);
        }

        /// <summary>
        /// Disposing closes the wrapped connection. Commands and transactions created through it
        /// cannot be used afterwards.
        /// </summary>
        public void Dispose ()
        {
            connection.Dispose ();
        }
		#endregion

        /// <summary>
        /// Shortcut for a command without parameters.
        /// </summary>
        private SqlCommand CreateCommand(string commandText)
        {
            return CreateCommand (commandText, EmptyArray<SqlParameter>.Instance);
        }

        /// <summary>
        /// Each key/value pair becomes a SqlParameter whose type is inferred from the value.
        /// ADO.NET does not send a parameter whose Value is null, so SQL NULL needs DBNull.Value.
        /// An empty input returns the empty instance without allocating.
        /// </summary>
        private SqlParameter[] ToSqlParameters(KeyValuePair<string, object>[] parameters)
        {
            SqlParameter[] convertedParameters = EmptyArray<SqlParameter>.Instance;
            if (parameters.Length > 0)
            {
                convertedParameters = new SqlParameter[parameters.Length];
                int paramsCount = 0;
                foreach (KeyValuePair<string, object> param in parameters)
                {
                    convertedParameters[paramsCount++] = new SqlParameter(param.Key, param.Value);
                }
            }
            return convertedParameters;
        }

        /// <summary>
        /// When one side is empty, the other array itself is returned without copying. Otherwise a
        /// new array holds first followed by second. Example: two value parameters and one filter
        /// parameter give three, with the filter at index 2.
        /// </summary>
        private SqlParameter[] AllSqlParameters(SqlParameter[] first, SqlParameter[] second)
        {
            if (first.Length == 0)
            {
                return second;
            }
            
            if (second.Length ==0)
            {
                return first;
            }

            var all = new SqlParameter[first.Length + second.Length];
            first.CopyTo (all,0);
            second.CopyTo (all,first.Length);
            return all;
        }

        /// <summary>
        /// At debug level, logs the command text and every parameter value before execution.
        /// </summary>
        private SqlCommand CreateCommand(string commandText, SqlParameter[] parameters)
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("commandText: {0}", commandText);
                if (parameters.Length > 0)
                {
                    log.Debug("parameters:");
                    foreach (var param in parameters)
                    {
                        log.Debug("{0}:{1}", param.ParameterName, param.Value);
                    }
                }
            }
            
            var cmd = connection.CreateCommand ();
            cmd.CommandText = commandText;
            cmd.CommandTimeout = commandsTimeout;
            cmd.Parameters.AddRange (parameters);
            // SqlClient rejects a command on a connection with a pending local transaction unless
            // the command names that transaction, so it is attached here.
            if (currentTransaction != null)
            {
                cmd.Transaction = currentTransaction.InnerTransaction;
            }
            return cmd;
        }

        /// <summary>
        /// With a transaction already open, the action runs inside it. Otherwise a new transaction
        /// is begun and committed after the action. If the action throws, Commit is skipped, and
        /// disposing the SqlTransaction rolls the work back and clears currentTransaction.
        /// </summary>
        private void ExecuteInTransacion (Action action)
        {
            bool hasCurrentTransaction = currentTransaction != null;
            
            if (hasCurrentTransaction)
            {
                action ();
            }
            else
            {
                using (var t = BeginTransaction())
                {
                    action ();
                    t.Commit ();
                }
            }
        }

        #region - Internal class for IQcDbTransaction -

        /// <summary>
        /// Pairs the SqlTransaction with its owning wrapper, so disposing it can free the wrapper's
        /// single transaction slot.
        /// </summary>
        private class QcDbTransaction : IQcDbTransaction
        {
            public QcDbTransaction (QcDbConnection connection, SqlTransaction transaction)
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
            /// Commit leaves the wrapper's currentTransaction set, so only Dispose allows a new
            /// BeginTransaction.
            /// </summary>
            public void Commit ()
            {
                innerTransaction.Commit ();
            }

            public void Rollback ()
            {
                innerTransaction.Rollback ();
            }

            /// <summary>
            /// The owner's slot is cleared first, then the inner transaction is disposed.
            /// SqlTransaction.Dispose rolls back work that was not committed.
            /// </summary>
            public void Dispose ()
            {
                connection.currentTransaction = null;
                innerTransaction.Dispose ();
            }

            /// <summary>
            /// The owning wrapper, whose private currentTransaction field Dispose resets.
            /// </summary>
            private readonly QcDbConnection connection;
            private readonly SqlTransaction innerTransaction;
        }

        #endregion
    }

}
