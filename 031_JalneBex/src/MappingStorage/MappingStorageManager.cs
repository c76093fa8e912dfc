/*
 * Keeps a registry table of mapping storages, with one row per linked-connections pair, and turns
 * each row into an in-memory MappingStorageImpl that shares this manager's connection provider.
 * Each public call opens its own database connection and takes a table-level lock on the registry.
 * Reads use a shared lock. Creating or removing a storage takes an exclusive lock and runs in a
 * transaction that also creates or drops that storage's own tables. Sub-storages are never
 * registered here; they are always obtained from their parent storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;

namespace JalneBex.MappingStorage
{
	public class MappingStorageManager : IMappingStorageManager
	{
		private static readonly MappingStoragesTable mappingStoragesTable = new MappingStoragesTable();
		private readonly IQcDbConnectionProvider connectionProvider;

		public MappingStorageManager(IQcDbConnectionProvider connectionProvider)
		{
			this.connectionProvider = connectionProvider;
		}

		#region IMappingStorageManager Members

		public IMappingStorage GetMappingStorage(LinkedConnectionsPair linkedConnectionsPair, bool createIfNotExists)
		{
			return GetMappingStorage(linkedConnectionsPair.Id, linkedConnectionsPair.Connection1Id, linkedConnectionsPair.Connection2Id, createIfNotExists);
		}

		/// <summary>
		/// createIfNotExists applies only to the parent storage, and the sub-storage is then taken
		/// from it by the types pair id. Null comes back only when the parent is missing and is not
		/// created.
		/// </summary>
		public IMappingSubStorage GetMappingSubStorage(LinkedObjectTypesPair linkedObjectTypesPair, bool createIfNotExists)
		{
			MappingStorageImpl storage = GetMappingStorage(linkedObjectTypesPair.LinkedConnectionsPairId, linkedObjectTypesPair.Connection1Id, linkedObjectTypesPair.Connection2Id, createIfNotExists);
			if (storage != null)
				return storage.GetSubStorage(linkedObjectTypesPair.Id);
			return null;
		}

		public bool TryGetMappingStorage(Guid linkedConnectionsPairId, out IMappingStorage storage)
		{
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				using (dbConnection.SetLock(mappingStoragesTable.TableName, DbLockMode.Shared))
				{
					MappingStorageImpl storageImpl = DbGetMappingStorage(linkedConnectionsPairId, dbConnection);
					if (storageImpl != null)
					{
						storage = storageImpl;
						return true;
					}
				}
			}
			storage = null;
			return false;
		}

		/// <summary>
		/// Success depends only on the parent storage existing, and the sub-storage is fetched from
		/// it without any further check.
		/// </summary>
		public bool TryGetMappingSubStorage(Guid linkedConnectionsPairId, Guid linkedObjectTypesPairId, out IMappingSubStorage subStorage)
		{
			IMappingStorage storage;
			if (TryGetMappingStorage(linkedConnectionsPairId, out storage))
			{
				subStorage = storage.GetSubStorage(linkedObjectTypesPairId);
				return true;
			}
			subStorage = null;
			return false;
		}

		/// <summary>
		/// As an iterator, this method runs nothing until enumeration starts, and the connection
		/// and shared lock stay held until the caller finishes or disposes the enumerator.
		/// </summary>
		public IEnumerable<IMappingStorage> EnumerateExistingMappingStorages()
		{
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				using (dbConnection.SetLock(mappingStoragesTable.TableName, DbLockMode.Shared))
					foreach (var record in dbConnection.Select(mappingStoragesTable.TableName)) 
						yield return CreateMappingStorageInMemory(record);
			}
		}

		/// <summary>
		/// Does nothing when no storage is registered for the id.
		/// </summary>
		public void RemoveMappingStorage(Guid linkedConnectionsPairId)
		{
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				using (dbConnection.SetLock(mappingStoragesTable.TableName, DbLockMode.Exclusive))
				{
					MappingStorageImpl storageImpl = DbGetMappingStorage(linkedConnectionsPairId, dbConnection);
					if (storageImpl != null)
						DbRemoveMappingStorage(storageImpl, dbConnection);
				}
			}
		}

		#endregion

		private MappingStorageImpl GetMappingStorage(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id, bool createIfNotExists)
		{
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				// The lock is exclusive only when a storage may be created, so the lookup and the
				// insert that follows run under one lock. Plain reads share the lock with other
				// readers.
				using (dbConnection.SetLock(mappingStoragesTable.TableName, createIfNotExists ? DbLockMode.Exclusive : DbLockMode.Shared))
				{
					MappingStorageImpl storageImpl = DbGetMappingStorage(linkedConnectionsPairId, dbConnection);
					if (storageImpl == null && createIfNotExists)
					{
						storageImpl = CreateMappingStorageInMemory(linkedConnectionsPairId, connection1Id, connection2Id);
						DbCreateMappingStorage(storageImpl, dbConnection);
					}
					return storageImpl;
				}
			}
		}

		private MappingStorageImpl DbGetMappingStorage(Guid linkedConnectionsPairId, IQcDbConnection dbConnection)
		{
			// FirstOrDefault gives null when no row matches, and the primary key on the pair id
			// column allows at most one match.
			return dbConnection.Select(mappingStoragesTable.TableName,
				new EqualColumnFilter(MappingStoragesTable.LinkedConnectionsPairIdColumn, linkedConnectionsPairId))
				.Select(CreateMappingStorageInMemory)
				.FirstOrDefault();
		}

		private void DbCreateMappingStorage(MappingStorageImpl storage, IQcDbConnection dbConnection)
		{
			// The storage's own tables are created before its registry row is inserted, all inside
			// one transaction, and Commit is the last step.
			using (IQcDbTransaction transaction = dbConnection.BeginTransaction())
			{
				storage.CreateTables(dbConnection);
				var tableRow = new TableRecord(mappingStoragesTable.Columns);
				tableRow.SetColumnValue(MappingStoragesTable.LinkedConnectionsPairIdColumn, storage.LinkedConnectionsPairId);
				tableRow.SetColumnValue(MappingStoragesTable.Connection1IdColumn, storage.Connection1Id);
				tableRow.SetColumnValue(MappingStoragesTable.Connection2IdColumn, storage.Connection2Id);
				dbConnection.InsertTableRecord(mappingStoragesTable.TableName, tableRow);
				transaction.Commit();
			}
		}

		private void DbRemoveMappingStorage(MappingStorageImpl storage, IQcDbConnection dbConnection)
		{
			using (IQcDbTransaction transaction = dbConnection.BeginTransaction())
			{
				// Drops the storage's tables first and then deletes its registry row, inside one
				// transaction.
				storage.DropTables(dbConnection);
				var columnFilter = new EqualColumnFilter(MappingStoragesTable.LinkedConnectionsPairIdColumn, storage.LinkedConnectionsPairId);
				dbConnection.DeleteFrom(mappingStoragesTable.TableName, columnFilter);
				transaction.Commit();
			}
		}

		private MappingStorageImpl CreateMappingStorageInMemory(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id)
		{
			return new MappingStorageImpl(linkedConnectionsPairId, connection1Id, connection2Id, connectionProvider);
		}

		private MappingStorageImpl CreateMappingStorageInMemory(IDataRecord record)
		{
			// Each column is cast straight to Guid, so the record must come from the
			// mappingStorages table with all three columns present and non-null.
			Guid linkedConnectionsPairId = (Guid)record[MappingStoragesTable.LinkedConnectionsPairIdColumn.Name];
			Guid connection1Id = (Guid)record[MappingStoragesTable.Connection1IdColumn.Name];
			Guid connection2Id = (Guid)record[MappingStoragesTable.Connection2IdColumn.Name];
			return CreateMappingStorageInMemory(linkedConnectionsPairId, connection1Id, connection2Id);
		}
	}
}
