using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torritix.QuickConnect.QcProjects.BulkInsert;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.QcDbConnection
{
	/// <summary>
	/// Supports the quick connect implementation of a database connection
	/// </summary>
	public interface IQcDbConnection : IDisposable
	{
		/// <summary>
		/// Gets or sets the timeout of the database operations
		/// </summary>
		int CommandsTimeout { get; set; }

		/// <summary>
		/// Gets or sets the limitation of the records to recive when calling HowManyRecordsYouWant.
		/// </summary>
		int SelectResultsLimit { get; set; }

		/// <summary>
		/// Gets the current connection state to the database
		/// </summary>
		ConnectionState State { get; }

		/// <summary>
		/// Begins a transaction on the database with the default isolation level
		/// </summary>
		/// <returns>
		///   A new <see cref="IQcDbTransaction"/> object for the current transaction
		/// </returns>
		IQcDbTransaction BeginTransaction();

		/// <summary>
		/// Begins a transaction on the database with the specified
		/// isolation level
		/// </summary>
		/// <param name="iso">The isolation level to use for the transaction.</param>
		/// <returns>A new <see cref="IQcDbTransaction"/> object for the current transaction including
		///   Null if a transaction is already active.
		/// </returns>
		IQcDbTransaction BeginTransaction(IsolationLevel iso);

		/// <summary>
		/// Gets the current transaction.
		/// </summary>
		/// <value>
		/// The current transaction, if transaction is not active yet - 
		/// will return null
		/// The <see cref="IQcDbTransaction"/>.
		/// </value>
		IQcDbTransaction CurrentTransaction { get; }

		/// <summary>
		/// Sets the lock on static resource (object). This method equal to
		/// sp_getapplock in MS SQL Server
		/// </summary>
		/// <param name="lockName">Name of the lock.</param>
		/// <returns>sp_getapplock return's value</returns>
		IQcDbLock SetLock(string lockName);

		/// <summary>
		/// Sets the lock on static resource (object).
		/// </summary>
		/// <param name="lockName">Name of the lock.</param>
		/// <param name="mode">Lock operation mode.</param>
		/// <returns>sp_getapplock return's value</returns>
		IQcDbLock SetLock(string lockName, DbLockMode mode);

		/// <summary>
		/// Sets the lock on static resource (object).
		/// </summary>
		/// <param name="lockName">Name of the lock.</param>
		/// <param name="mode">Lock operation mode.</param>
		/// <param name="timeout">Lock operation timout.</param>
		/// <returns>sp_getapplock return's value</returns>
		IQcDbLock SetLock(string lockName, DbLockMode mode, int timeout);

		/// <summary>
		/// Sets the lock on static resource (object).
		/// </summary>
		/// <param name="lockName">Name of the lock.</param>
		/// <param name="mode">Lock operation mode.</param>
		/// <param name="owner">Owner type.</param>
		/// <returns>sp_getapplock return's value</returns>
		IQcDbLock SetLock(string lockName, DbLockMode mode, DbLockOwner owner);

		/// <summary>
		/// Sets the lock on static resource (object).
		/// </summary>
		/// <param name="lockName">Name of the lock.</param>
		/// <param name="mode">Lock operation mode.</param>
		/// <param name="owner">Owner type.</param>
		/// <param name="timeout">Lock operation timout.</param>
		/// <returns>sp_getapplock return's value</returns>
		IQcDbLock SetLock(string lockName, DbLockMode mode, DbLockOwner owner, int timeout);


		#region BULK INSERT
		/// <summary>
		/// Creates implementation of <see cref="IBulkInsert{T}"/>. Using the default 
		/// options for the sql bulk copy.
		/// </summary>
		/// <typeparam name="T">The objects type to be inserted</typeparam>
		/// <param name="destinationTable">The destination table for the bulk.</param>
		/// <param name="recordCreator">The record creator for the bulk, will convert the T objects into table records</param>
		/// <returns>The new <see cref="IBulkInsert{T}"/></returns>
		IBulkInsert<T> CreateBulkInserter<T>(StorageTable destinationTable, Converter<T, TableRecord> recordCreator);


		/// <summary>
		/// Creates the bulk inserter.
		/// </summary>
		/// <typeparam name="T">The objects type to be inserted</typeparam>
		/// <param name="destinationTable">The destination table for the bulk.</param>
		/// <param name="recordCreator">The record creator for the bulk, will convert the T objects into table records</param>
		/// <param name="copyOptions">The copy options for the bulk insert.</param>
		/// <returns>The new <see cref="IBulkInsert{T}"/></returns>
		IBulkInsert<T> CreateBulkInserter<T>(StorageTable destinationTable, Converter<T, TableRecord> recordCreator, SqlBulkCopyOptions copyOptions);
		#endregion

		#region CREATE TABLE
		/// <summary>
		/// Creates a new table in the database and allows the primary key contraints customization
		/// </summary>
		/// <param name="tableName">The table name</param>
		/// <param name="columns">The table's columns collection</param>
		/// <param name="primaryKeyConstraint">The primary key</param>
		void CreateTable(string tableName, TableColumnCollection columns, PrimaryKeyConstraint primaryKeyConstraint, IList<TableIndex> indexes, IList<TableForeignKey> foreignKeys);

		/// <summary>
		/// Creates a new table in the database
		/// </summary>
		/// <param name="tableName">The table name</param>
		/// <param name="columns">The table's columns collection</param>
		void CreateTable(string tableName, TableColumnCollection columns);

		/// <summary>
		/// Creates a new table with the given table definition
		/// </summary>
		/// <param name="table">The table definition which should be created</param>
		void CreateTable(StorageTable table);
		#endregion

		#region IS TABLE EXISTS
		/// <summary>
		/// Determines whether the specified table exists.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>
		///   <c>true</c> if the specified table name exists; otherwise, <c>false</c>.
		/// </returns>
		bool IsTableExists(string tableName);

		/// <summary>
		/// Determines whether the specified table exists
		/// </summary>
		/// <param name="table">The table schema definition</param>
		/// <returns>
		///   <c>true</c> if the specified table exists; otherwise, <c>false</c>.
		/// </returns>
		bool IsTableExists(StorageTable table);
		#endregion

		#region DROP TABLE
		/// <summary>
		/// Drops a table which exists in the database
		/// </summary>
		/// <param name="tableName">The table name</param>
		void DropTable(string tableName);

		/// <summary>
		/// Drops a table which exists in the database
		/// </summary>
		/// <param name="table">The table which should be dropped</param>
		void DropTable(StorageTable table);
		#endregion

		#region INSERT
		/// <summary>
		/// Insert a record into the table
		/// </summary>
		/// <param name="tableName">The table name</param>
		/// <param name="record">The record to insert</param>
		void InsertTableRecord(string tableName, TableRecord record);

		/// <summary>
		/// Insert a record into the table and returns the new created scope identity
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="record">The record to insert.</param>
		/// <typeparam name="T">The type of the scope identity.</typeparam>
		/// <returns>The scope identity</returns>
		T InsertTableRecordReturnScopeIdentity<T>(string tableName, TableRecord record);
		#endregion

		#region UPDATE OR INSERT
		/// <summary>
		/// Updates the or insert table record into the table
		/// </summary>
		/// <param name="tableName">The table name</param>
		/// <param name="record">The record</param>
		/// <param name="whereColumn">The where column to choose the table's row to update, supports update of primary keys</param>
		void UpdateOrInsertTableRecord(string tableName, TableRecord record, TableColumn whereColumn);

		/// <summary>
		/// Updates the or insert table record into the table
		/// </summary>
		/// <param name="tableName">The table name</param>
		/// <param name="record">The record</param>
		/// <param name="whereColumns">The where columns to choose the table's row to update, supports update of primary keys</param>
		void UpdateOrInsertTableRecord(string tableName, TableRecord record, TableColumn[] whereColumns);
		#endregion

		#region UPDATE
		/// <summary>
		/// Updates the values in the specified column.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="updateColumn">The update column with its new value.</param>
		void UpdateTable(string tableName, ColumnWithValue updateColumn);

		/// <summary>
		/// Updates the values in the specified column where the filter records.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="updateColumn">The update column with its new value.</param>
		/// <param name="filter">The filter.</param>
		void UpdateTable(string tableName, ColumnWithValue updateColumn, ColumnFilter filter);

		/// <summary>
		/// Updates the values in the specified column where the filters records.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="updateColumn">The update column with its new value.</param>
		/// <param name="filter">The filters.</param>
		void UpdateTable(string tableName, ColumnWithValue updateColumn, ColumnFilter[] filter);

		/// <summary>
		/// Updates the values in the specified columns.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="updateColumns">The update columns with their new values.</param>
		void UpdateTable(string tableName, ColumnWithValue[] updateColumns);

		/// <summary>
		/// Updates the values in the specified columns where the filter records.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="updateColumns">The update columns with their new values.</param>
		/// <param name="filter">The filter.</param>
		void UpdateTable(string tableName, ColumnWithValue[] updateColumns, ColumnFilter filter);

		/// <summary>
		/// Updates the values in the specified columns where the filters records.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="updateColumns">The update columns with their new values.</param>
		/// <param name="filter">The filters.</param>
		void UpdateTable(string tableName, ColumnWithValue[] updateColumns, ColumnFilter[] filter);
		#endregion

		#region SELECT
		/// <summary>
		/// Selects the specified all the table records.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>The table records</returns>
		IEnumerable<IDataRecord> Select(string tableName);

		/// <summary>
		/// Selects all the records from the table which meets the filter
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>filtered table records</returns>
		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter filter);

		/// <summary>
		/// Selects all the records from the table which meets the filters of the array
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filters array.</param>
		/// <returns>filtered table records</returns>
		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter[] filter);


		/// <summary>
		/// Selects all the records from the table ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered table records</returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Selects all the records from the table which meets the filter
		/// and ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered and filtered table records</returns>
		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Selects all the records from the table which meets the filter array
		/// and ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filter array.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered and filtered table records</returns>
		IEnumerable<IDataRecord> Select(string tableName, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Selects the specified table's specified column all the records.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The query's select columns.</param>
		/// <returns>
		/// The table's selected column records
		/// </returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn);

		/// <summary>
		/// Selects the specified table's specified column all the records with filter.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The query's select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>
		/// The table's selected filtered columns values
		/// </returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter filter);

		/// <summary>
		/// Selects the specified table's specified column all the records with filter.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The query's select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter array.</param>
		/// <returns>
		/// The table's selected filtered columns values
		/// </returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter[] filter);
		
		/// <summary>
		/// Selects all the records from the specified table's specified column ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The select column,excluding the constant columns.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered column values</returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Selects records from the specified table's specified column which meets the filter
		/// and ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The select column, excluding the constant columns.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered and filtered column value records</returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType);
		
		/// <summary>
		/// Selects records from the specified table's specified column which meets the filter array
		/// and ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The select column, excluding the constant columns.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered and filtered column value records</returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn selectColumn, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType);



		/// <summary>
		/// Selects all the records of specified table's specified columns.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumns">The select columns, excluding the constant columns.</param>
		/// <returns>
		/// table's selected columns values
		/// </returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns);

		/// <summary>
		/// Selects records from the specified table's specified columns which meets the filter.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumns">The select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>
		/// The table's selected columns values
		/// </returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter filter);

		/// <summary>
		/// Selects records from the specified table's specified columns which meets the filter array.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumns">The select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter array.</param>
		/// <returns>
		/// The table's selected columns values.
		/// </returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter[] filter);
		
		/// <summary>
		/// Selects the records from specified table's specified columns ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumns">The select columns, excluding the constant columns.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered columns values records</returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Selects the records from the specified table's specified columns which meets the filter
		/// and ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumns">The select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered and filtered columns values records</returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType);
		
		/// <summary>
		/// Selects the records from the specified table's specified columns which meets the filter array
		/// and ordered by its order by instructions
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumns">The select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter array.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered and filtered columns values records</returns>
		IEnumerable<IDataRecord> Select(string tableName, TableColumn[] selectColumns, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType);
		#endregion

		#region SELECT FILTERED QUERY
		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>The select query filtered result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter filter);

		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered filtered query result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter filter, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="sqlParams">The SQL parameters.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>The select query filtered result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter);

		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="sqlParams">The SQL params.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered filtered query result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter filter,
																  TableColumn orderByColumn, OrderBy orderByType);


		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>The select query filtered result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter[] filter);

		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="filter">The filter array.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered filtered query result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, ColumnFilter[] filter, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="sqlParams">The SQL parameters.</param>
		/// <param name="filter">The filter array.</param>
		/// <returns>The select query filtered result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter);

		/// <summary>
		/// Gets the filtered query result.
		/// </summary>
		/// <param name="baseQuery">The base query.</param>
		/// <param name="sqlParams">The SQL parameters.</param>
		/// <param name="filter">The filter array.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered filtered query result</returns>
		IEnumerable<IDataRecord> GetFilteredQueryResult(string baseQuery, SqlParameter[] sqlParams, ColumnFilter[] filter,
																  TableColumn orderByColumn, OrderBy orderByType);
		#endregion

		#region SELECT SCALAR VALUE
		/// <summary>
		/// Selects the specified table's specified column filtered result.
		/// </summary>
		/// <typeparam name="T">The selected value</typeparam>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The query's select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>T</returns>
		T SelectScalar<T>(string tableName, TableColumn selectColumn, ColumnFilter filter);

		/// <summary>
		/// Selects the specified table's specified column filtered result.
		/// </summary>
		/// <typeparam name="T">The selected value</typeparam>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="selectColumn">The query's select columns, excluding the constant columns.</param>
		/// <param name="filter">The filter array.</param>
		/// <returns>
		/// T
		/// </returns>
		T SelectScalar<T>(string tableName, TableColumn selectColumn, ColumnFilter[] filter);
		#endregion

		#region SELECT COUNT
		/// <summary>
		/// Selects the count of the records in the table.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>count int</returns>
		int SelectCount(string tableName);

		/// <summary>
		/// Selects the count of the records in the table which meets the filter.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>count int</returns>
		int SelectCount(string tableName, ColumnFilter filter);

		/// <summary>
		/// Selects the specified table's specified column filtered result.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filter array.</param>
		/// <returns>count int</returns>
		int SelectCount(string tableName, ColumnFilter[] filter);
		#endregion

		#region DELETE
		/// <summary>
		/// Deletes all the records from the specified table.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>How many records deleted int</returns>
		int DeleteFrom(string tableName);

		/// <summary>
		/// Deletes the static records from the specified table which met filter.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>How many records deleted</returns>
		int DeleteFrom(string tableName, ColumnFilter filter);

		/// <summary>
		/// Deletes the static records from the specified table which met filter array.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="filter">The filter array.</param>
		/// <returns>How many records deleted</returns>
		int DeleteFrom(string tableName, ColumnFilter[] filter);
		#endregion

		#region SELECT QUERY
		/// <summary>
		/// Gets the COMPLETE query's records values for the given select query
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>The query records</returns>
		IEnumerable<IDataRecord> GetQueryResult(string query);

		/// <summary>
		/// Gets the COMPLETE query's records values for the given select query
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>The query records</returns>
		IEnumerable<IDataRecord> GetQueryResult(string query, params SqlParameter[] parameters);

		/// <summary>
		/// Gets the COMPLETE query's records values for the given select query
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>The query records</returns>
		IEnumerable<IDataRecord> GetQueryResult(string query, params KeyValuePair<string, object>[] parameters);

		/// <summary>
		/// Gets the ordered query result.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered query result</returns>
		IEnumerable<IDataRecord> GetQueryResult(string query, TableColumn orderByColumn, OrderBy orderByType);

		/// <summary>
		/// Gets the ordered query result.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered query result</returns>
		IEnumerable<IDataRecord> GetQueryResult(string query, SqlParameter[] parameters, TableColumn orderByColumn, OrderBy orderByType);
		
		/// <summary>
		/// Gets the ordered query result.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <param name="orderByColumn">The order by column.</param>
		/// <param name="orderByType">Type of the order by.</param>
		/// <returns>ordered query result</returns>
		IEnumerable<IDataRecord> GetQueryResult(string query, KeyValuePair<string, object>[] parameters, TableColumn orderByColumn, OrderBy orderByType);
		#endregion

		#region SELECT SCALAR
		/// <summary>
		/// Gets a single(one lined) scalar result.
		/// </summary>
		/// <typeparam name="T">The returned scalar type</typeparam>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>Returned scalar of the type T</returns>
		T GetScalarQueryResult<T>(string query, params SqlParameter[] parameters);

		/// <summary>
		/// Gets a single(one lined) scalar result.
		/// </summary>
		/// <typeparam name="T">The returned scalar type</typeparam>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>Returned scalar of the type T</returns>
		T GetScalarQueryResult<T>(string query, params KeyValuePair<string, object>[] parameters);

		/// <summary>
		/// Gets a single(one lined) scalar result.
		/// </summary>
		/// <typeparam name="T">The returned scalar type</typeparam>
		/// <param name="query">The query.</param>
		/// <returns>Returned scalar of the type T</returns>
		T GetScalarQueryResult<T>(string query);

		/// <summary>
		/// Executes the non query. and returns how many records were affected.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>How many records were affected</returns>
		int ExecuteNonQuery(string query, params SqlParameter[] parameters);

		/// <summary>
		/// Executes the non query. and returns how many records were affected.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="parameters">The parameters.</param>
		/// <returns>How many records were affected</returns>
		int ExecuteNonQuery(string query, params KeyValuePair<string, object>[] parameters);

		/// <summary>
		/// Executes the non query. and returns how many records were affected.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>
		/// How many records were affected
		/// </returns>
		int ExecuteNonQuery(string query);

		#endregion
	}
}
