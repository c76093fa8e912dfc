/*
 * Keeps one mapping storage per linked connections pair: a row in the mappingStorages table
 * records the pair id and its two connection ids, and MappingStorageImpl creates and drops that
 * storage's own tables. Each public call opens a connection, holds a lock on the mappingStorages
 * table for the duration, looks up the row and turns it into an in-memory MappingStorageImpl that
 * carries the connection provider for its later work. Creation and removal change the storage's
 * tables and its registry row in one transaction under an exclusive lock. Sub-storages are
 * obtained from the storage found for the pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;


namespace Torritix.QuickConnect.MappingStorage
{

    public class MappingStorageManager : IMappingStorageManager
    {
        #region Constructor + Destructor Methods

        public MappingStorageManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        #endregion

        #region Protected + Private Methods

        private MappingStorageImpl GetMappingStorage(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id, bool createIfNotExists)
        {
            // The lock mode follows createIfNotExists: Exclusive when the storage may be created,
            // SharedNoWait for a plain lookup.
            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (dbConnection.SetLock(mappingStoragesTable.TableName, createIfNotExists ? DbLockMode.Exclusive : DbLockMode.SharedNoWait))
            {
                // Lookup and creation run under the same lock and connection, so the existence
                // check and the insert are not split across separate locks.
                var storage = DbGetMappingStorage(linkedConnectionsPairId, dbConnection);
                // With createIfNotExists false a missing storage yields null, which
                // GetMappingSubStorage checks for.
                if (storage == null && createIfNotExists)
                {
                    storage = CreateMappingStorageInMemory(linkedConnectionsPairId, connection1Id, connection2Id);
                    // The in-memory object is built first because DbCreateMappingStorage asks it
                    // to create its own tables before the registry row is inserted.
                    DbCreateMappingStorage(storage, dbConnection);
                }
                return storage;
            }
        }

        private MappingStorageImpl DbGetMappingStorage(Guid linkedConnectionsPairId, IQcDbConnection dbConnection)
        {
            // The LINQ projection runs only when FirstOrDefault enumerates, here while the
            // caller's connection is still open; the primary key on the pair id means at most one
            // row can match.
            var storages = dbConnection.Select(mappingStoragesTable.TableName, new EqualColumnFilter(MappingStoragesTable.LinkedConnectionsPairIdColumn, linkedConnectionsPairId))
                .Select(CreateMappingStorageInMemory);
            return storages.FirstOrDefault();
        }

        private void DbCreateMappingStorage(MappingStorageImpl storage, IQcDbConnection dbConnection)
        {
            // Table creation and the registry insert share one transaction; if either throws,
            // Commit is skipped and the transaction is disposed uncommitted.
            using (var tranaction = dbConnection.BeginTransaction())
            {
                storage.CreateTables(dbConnection);
                var tableRecord = new TableRecord(mappingStoragesTable.Columns);
                tableRecord.SetColumnValue(MappingStoragesTable.LinkedConnectionsPairIdColumn, storage.LinkedConnectionsPairId);
                tableRecord.SetColumnValue(MappingStoragesTable.Connection1IdColumn, storage.Connection1Id);
                tableRecord.SetColumnValue(MappingStoragesTable.Connection2IdColumn, storage.Connection2Id);
                dbConnection.InsertTableRecord(mappingStoragesTable.TableName, tableRecord);
                tranaction.Commit();
            }
        }

        private void DbRemoveMappingStorage(MappingStorageImpl storage, IQcDbConnection dbConnection)
        {
            using (var tranaction = dbConnection.BeginTransaction())
            {
                // Tables are dropped before the registry row is deleted, in one transaction, the
                // reverse of the order in DbCreateMappingStorage.
                storage.DropTables(dbConnection);
                var pkFilter = new EqualColumnFilter(MappingStoragesTable.LinkedConnectionsPairIdColumn, storage.LinkedConnectionsPairId);
                dbConnection.DeleteFrom(mappingStoragesTable.TableName, pkFilter);
                tranaction.Commit();                
            }
        }

        private MappingStorageImpl CreateMappingStorageInMemory(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id)
        {
            return new MappingStorageImpl(linkedConnectionsPairId, connection1Id, connection2Id, connectionProvider);
        }

        /// <summary>
        /// Rebuilds a storage from a mappingStorages row; the three columns are cast straight to
        /// Guid, matching their uniqueidentifier definitions.
        /// </summary>
        private MappingStorageImpl CreateMappingStorageInMemory(System.Data.IDataRecord record)
        {
            var linkedConnectionsPairId = (Guid)record[MappingStoragesTable.LinkedConnectionsPairIdColumn.Name];
            var connection1Id = (Guid)record[MappingStoragesTable.Connection1IdColumn.Name];
            var connection2Id = (Guid)record[MappingStoragesTable.Connection2IdColumn.Name];
            return CreateMappingStorageInMemory(linkedConnectionsPairId, connection1Id, connection2Id);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Static: supplies only the table name and column definitions, shared by all managers.
        /// </summary>
        private static readonly MappingStoragesTable mappingStoragesTable = new MappingStoragesTable();
        private readonly IQcDbConnectionProvider connectionProvider;

        #endregion

        #region IMappingStorageManager Methods

        public IMappingStorage GetMappingStorage(LinkedConnectionsPair linkedConnectionsPair, bool createIfNotExists)
        {
            return GetMappingStorage(linkedConnectionsPair.Id, linkedConnectionsPair.Connection1Id,
                                     linkedConnectionsPair.Connection2Id, createIfNotExists);
        }

        /// <summary>
        /// When the storage is missing and not created, returns null instead of asking for a
        /// sub-storage.
        /// </summary>
        public IMappingSubStorage GetMappingSubStorage(LinkedObjectTypesPair linkedObjectTypesPair, bool createIfNotExists)
        {
            var storage = GetMappingStorage(linkedObjectTypesPair.LinkedConnectionsPairId,
                                            linkedObjectTypesPair.Connection1Id, linkedObjectTypesPair.Connection2Id,
                                            createIfNotExists);
            return storage == null ? null : storage.GetSubStorage(linkedObjectTypesPair.Id);
        }

        /// <summary>
        /// The lock is released when this method returns, so the storage handed out is used
        /// afterwards without it, doing its own work through the connection provider.
        /// </summary>
        public bool TryGetMappingStorage(Guid linkedConnectionsPairId, out IMappingStorage storage)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (dbConnection.SetLock(mappingStoragesTable.TableName, DbLockMode.Shared))
            {
                var st = DbGetMappingStorage(linkedConnectionsPairId, dbConnection);
                if (st != null)
                {
                    storage = st;
                    return true;
                }
            }
            storage = null;
            return false;
        }

        /// <summary>
        /// Returns true whenever the parent storage exists; the sub-storage is only requested from
        /// it, not checked for existence here.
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
        /// Looks up the storage of the shared pair named in the rule, not of the caller's own pair.
        /// </summary>
        public bool TryGetSharedMappingSubStorage(SharedMappingSettings sharedMappingRule, out ISharedMappingSubStorage subStorage)
        {
            IMappingStorage storage;
            if (TryGetMappingStorage(sharedMappingRule.SharedLinkedConnectionsPairId, out storage))
            {
                subStorage = storage.GetSharedMappingSubStorage(sharedMappingRule);
                return true;
            }
            subStorage = null;
            return false;
        }

        /// <summary>
        /// Being an iterator, this opens the connection and takes the shared lock only when
        /// enumeration starts, and holds both until enumeration ends or the enumerator is disposed;
        /// a caller that stops early must dispose it to release the lock.
        /// </summary>
        public IEnumerable<IMappingStorage> EnumerateExistingMappingStorages()
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (dbConnection.SetLock(mappingStoragesTable.TableName, DbLockMode.Shared))
                foreach (var record in dbConnection.Select(mappingStoragesTable.TableName))
                    yield return CreateMappingStorageInMemory(record);
        }

        public void RemoveMappingStorage(Guid linkedConnectionsPairId)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            using (dbConnection.SetLock(mappingStoragesTable.TableName, DbLockMode.Exclusive))
            {
                // Does nothing when no storage exists for the id, so a second removal of the same
                // id is a no-op.
                var storage = DbGetMappingStorage(linkedConnectionsPairId, dbConnection);
                if (storage != null)
                    DbRemoveMappingStorage(storage, dbConnection);
            }
        }

        #endregion

    }

}
