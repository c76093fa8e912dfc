/*
 * Defines the full database access surface for the rest of the program: connection settings and
 * state, transactions, named locks, bulk inserts, table creation and removal, record inserts,
 * updates, upserts, selects, counts, deletes and raw SQL. Most operations come as overload
 * families that add, step by step, a single ColumnFilter or an array of them, selected columns,
 * and an ORDER BY column with its direction. Row results come back as IEnumerable<IDataRecord>, so
 * callers read fields through that interface rather than through typed objects. The connection is
 * IDisposable and is handed out by IQcDbConnectionProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JalneBex.QcProjects.BulkInsert;
using JalneBex.QcProjects.Tables;

namespace JalneBex.QcDbConnection
{
	public interface IQcDbConnection : IDisposable
	{
		// properties
		int CommandsTimeout { get; set; }

		/// <summary>
		/// Uses the System.Data ConnectionState enum, so callers can test for Open, Closed, Broken
		/// and the other standard values.
		/// </summary>
		ConnectionState State { get; }

		int SelectResultsLimit { get; set; }

		// transaction handling
		IQcDbTransaction BeginTransaction();

		/// <summary>
		/// Takes a System.Data IsolationLevel; the overload above takes none and leaves the level
		/// to the implementation.
		/// </summary>
		IQcDbTransaction BeginTransaction(IsolationLevel iso);

		/// <summary>
		/// Typed as IQcDbTransaction, whose own Connection property points back to a connection of
		/// this interface.
		/// </summary>
		IQcDbTransaction CurrentTransaction { get; }

		// locking
		IQcDbLock SetLock(string lockName);

		/// <summary>
		/// The SetLock overloads add mode, owner and timeout in turn; the returned lock is
		/// IDisposable and also has ReleaseLock, so it can scope a using block.
		/// </summary>
		IQcDbLock SetLock(string lockName, DbLockMode mode);

		IQcDbLock SetLock(string lockName, DbLockMode mode, int timeout);

		IQcDbLock SetLock(string lockName, DbLockMode mode, DbLockOwner owner);

		IQcDbLock SetLock(string lockName, DbLockMode mode, DbLockOwner owner, int timeout);

		// insert
		IBulkInsert<T> CreateBulkInserter<T>(StorageTable destinationTable, Converter<T, TableRecord> recordCreator);

		/// <summary>
		/// The Converter delegate maps each T to a TableRecord for the destination table;
		/// SqlBulkCopyOptions is the SqlClient flags enum, so its options combine with bitwise OR.
		/// </summary>
		IBulkInsert<T> CreateBulkInserter<T>(StorageTable destinationTable, Converter<T, TableRecord> recordCreator,
		                                     SqlBulkCopyOptions copyOptions);

		/// <summary>
		/// The full form takes primary key columns, indexes and foreign keys; the shorter overloads
		/// below take only columns or a StorageTable.
		/// </summary>
		void CreateTable(string tableName, TableColumnCollection columns, IList<TableColumn> primaryKeyColumns,
		                 IList<TableIndex> indexes, IList<TableForeignKey> foreignKeys);

		void CreateTable(string tableName, TableColumnCollection columns);

		void CreateTable(StorageTable table);

		bool IsTableExists(string tableName);

		bool IsTableExists(StorageTable table);

		void DropTable(string tableName);

		void DropTable(StorageTable table);

		void InsertTableRecord(string tableName, TableRecord record);

		/// <summary>
		/// The generic T sets the type that the returned value is read as.
		/// </summary>
		T InsertTableRecordReturnScopeIdentity<T>(string tableName, TableRecord record);

		void UpdateOrInsertTableRecord(string tableName, TableRecord record, TableColumn whereColumn);

		/// <summary>
		/// The array form keys the insert-or-update on several columns at once instead of one.
		/// </summary>
		void UpdateOrInsertTableRecord(string tableName, TableRecord record, TableColumn[] whereColumns);

		/// <summary>
		/// Overloads without a ColumnFilter carry no row condition; the later ones take one filter
		/// or an array.
		/// </summary>
		void UpdateTable(string tableName, ColumnWithValue updateColumn);

		void UpdateTable(string tableName, ColumnWithValue updateColumn, ColumnFilter filter);

		void UpdateTable(string tableName, ColumnWithValue updateColumn, ColumnFilter[] filter);

		void UpdateTable(string tableName, ColumnWithValue[] updateColumns);

		void UpdateTable(string tableName, ColumnWithValue[] updateColumns, ColumnFilter filter);

		void UpdateTable(string tableName, ColumnWithValue[] updateColumns, ColumnFilter[] filter);

		IEnumerable<IDataRecord> Select(string tableName);

		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter filter);

		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter[] filter);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn orderByColumn, OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter filter, TableColumn orderByColumn,
		                                OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter[] filter, TableColumn orderByColumn,
		                                OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter filter);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter[] filter);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, TableColumn orderByColumn,
		                                OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter filter,
		                                TableColumn orderByColumn, OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter[] filter,
		                                TableColumn orderByColumn, OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter filter);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter[] filter);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, TableColumn orderByColumn,
		                                OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter filter,
		                                TableColumn orderByColumn, OrderBy orderByType);

		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter[] filter,
		                                TableColumn orderByColumn, OrderBy orderByType);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter filter);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter filter, TableColumn orderByColumn,
		                                                OrderBy orderByType);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter,
		                                                TableColumn orderByColumn, OrderBy orderByType);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter[] filter);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter[] filter, TableColumn orderByColumn,
		                                                OrderBy orderByType);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter);

		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter,
		                                                TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Both scalar overloads require a filter; there is no unfiltered form, unlike SelectCount
		/// below.
		/// </summary>
		T SelectScalar<T>(string tableName, TableColumn selectColumn, ColumnFilter filter);

		T SelectScalar<T>(string tableName, TableColumn selectColumn, ColumnFilter[] filter);

		int SelectCount(string tableName);

		int SelectCount(string tableName, ColumnFilter filter);

		int SelectCount(string tableName, ColumnFilter[] filter);

		int DeleteFrom(string tableName);

		int DeleteFrom(string tableName, ColumnFilter filter);

		/// <summary>
		/// With params, a call passing one filter binds to the single-filter overload above, and a
		/// call with none binds to DeleteFrom(string), because C# prefers the normal form over the
		/// expanded form.
		/// </summary>
		int DeleteFrom(string tableName, params ColumnFilter[] filter);

		IEnumerable<IDataRecord> GetQueryResult(string query);

		IEnumerable<IDataRecord> GetQueryResult(string query, SqlParameter[] parameters);

		/// <summary>
		/// This overload takes the key-value array without params, so an explicit array is needed;
		/// passing a bare null here fails to compile as ambiguous with the SqlParameter[] overload.
		/// </summary>
		IEnumerable<IDataRecord> GetQueryResult(string query, KeyValuePair<string, object>[] parameters);

		IEnumerable<IDataRecord> GetQueryResult(string query, TableColumn orderByColumn, OrderBy orderByType);

		IEnumerable<IDataRecord> GetQueryResult(string query, SqlParameter[] parameters, TableColumn orderByColumn,
		                                        OrderBy orderByType);

		IEnumerable<IDataRecord> GetQueryResult(string query, KeyValuePair<string, object>[] parameters,
		                                        TableColumn orderByColumn, OrderBy orderByType);

		T GetScalarQueryResult<T>(string query, SqlParameter[] parameters);

		/// <summary>
		/// With params, GetScalarQueryResult&lt;T&gt;(query) still binds to the parameterless
		/// overload below, because C# prefers the normal form.
		/// </summary>
		T GetScalarQueryResult<T>(string query, params KeyValuePair<string, object>[] parameters);

		T GetScalarQueryResult<T>(string query);

		// execute
		int ExecuteNonQuery(string query, SqlParameter[] parameters);

		/// <summary>
		/// The same params and null rules as GetScalarQueryResult apply: a bare null second
		/// argument is ambiguous between the two array overloads.
		/// </summary>
		int ExecuteNonQuery(string query, params KeyValuePair<string, object>[] parameters);

		int ExecuteNonQuery(string query);
	}
}
