/*
 * Stores the objects of one connection in its own set of database tables and serves them back.
 * Each object is kept as an XML-serialized SystemEntry, keyed by anchor and object type. Side
 * tables hold references, password hashes and per-run import statistics. Every public operation
 * opens its own connection from the provider and takes a named database lock before it touches the
 * tables. Bulk loads go through import execution storages in both directions, and
 * ConnectorSpaceManager persists an ImportedDataContext beside the data. The internal members let
 * those storages and the manager work on a connection and lock they already hold.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ConnectorSpace
{
    /// <summary>
    /// Connector space for one connection; every member works on tables bound to connectionId
    /// through the table definitions built in the constructor.
    /// </summary>
    internal class ConnectorSpaceImpl : IConnectorSpace
    {
        /// <summary>
        /// Holds one serialized SystemEntry per anchor and object type; its table name is also the
        /// lock name for the references and password-hash tables.
        /// </summary>
        private readonly ConnectorSpaceTable mainTable;
        /// <summary>
        /// Holds referenced objects per root object and reference attribute; lookups match root
        /// anchor, root type and attribute name exactly.
        /// </summary>
        private readonly ConnectorSpaceReferencesTable referencesTable;
        /// <summary>
        /// Holds one password hash and timestamp per object anchor and type; SetPwdHash uses that
        /// pair as the upsert key.
        /// </summary>
        private readonly ConnectorSpacePwdHashTable pwdhashTable;
        /// <summary>
        /// Holds one row per recorded import run; unlike the other tables it is locked under its
        /// own name.
        /// </summary>
        private readonly ConnectorSpaceStatsTable statsTable;

        private readonly Guid connectionId;
        private readonly IQcDbConnectionProvider connectionProvider;
        /// <summary>
        /// Reads and saves the ImportedDataContext for this connection and an object type.
        /// </summary>
        private readonly ConnectorSpaceManager manager;

        /// <summary>
        /// The three side tables are built from mainTable, so mainTable must be created first here.
        /// </summary>
        public ConnectorSpaceImpl(Guid connectionId, ConnectorSpaceManager manager, IQcDbConnectionProvider connectionProvider)
        {
            mainTable = new ConnectorSpaceTable(connectionId);
            referencesTable = new ConnectorSpaceReferencesTable(mainTable);
            pwdhashTable = new ConnectorSpacePwdHashTable(mainTable);
            statsTable = new ConnectorSpaceStatsTable(mainTable);

            this.connectionId = connectionId;
            this.manager = manager;
            this.connectionProvider = connectionProvider;
        }

        public Guid ConnectionId
        {
            get
            {
                return connectionId;
            }
        }
        
        /// <summary>
        /// The sub-space gets this instance and routes its calls back through it, scoped to
        /// objectType.
        /// </summary>
        public IConnectorSubSpace GetSubSpace(string objectType)
        {
            return new ConnectorSubSpace(objectType, this);
        }

        /// <summary>
        /// Duplicate anchor and type pairs are ignored silently. The existence check and the insert
        /// run under one exclusive lock, so no other lock holder can insert the same pair between
        /// them.
        /// </summary>
        public void AddObject(Guid objectAnchor, SystemEntry newObject)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    // Existence is checked by anchor and by the type taken from the entry itself.
                    var obj = GetObject(objectAnchor, newObject.ObjectType, dbConnection);
                    if (obj == null)
                    {
                        AddObject(objectAnchor, newObject, dbConnection);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the old row and inserts a new one rather than editing in place, so the anchor
        /// itself can change. Both anchors may be the same value.
        /// </summary>
        public void UpdateObject(Guid oldObjectAnchor, Guid newObjectAnchor, SystemEntry updatedObject)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    using (var t = dbConnection.BeginTransaction())
                    {
                        // Deleting first means that when both anchors are equal, the insert does
                        // not collide with the old row.
                        RemoveObject(oldObjectAnchor, updatedObject.ObjectType, dbConnection);
                        AddObject(newObjectAnchor, updatedObject, dbConnection);
                        // The commit is only reached when both the delete and the insert succeed.
                        t.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only rows that match both anchor and type; it does nothing when there is no such
        /// row.
        /// </summary>
        public void RemoveObject(Guid objectAnchor, string objectType)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    RemoveObject(objectAnchor, objectType, dbConnection);
                }
            }
        }

        /// <summary>
        /// Returns null when no row matches, or when the stored XML is empty.
        /// </summary>
        public SystemEntry GetObject(Guid objectAnchor, string objectType)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    return GetObject(objectAnchor, objectType, dbConnection);
                }
            }
        }

        /// <summary>
        /// A null type means no type filter, so rows of every type are counted.
        /// </summary>
        public int GetObjectsCount()
        {
            return GetObjectsCount(null);
        }

        public int GetObjectsCount(string objectType)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    return objectType != null ?
                        dbConnection.SelectCount(mainTable.TableName, new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType)) :
                        dbConnection.SelectCount(mainTable.TableName);
                }
            }
        }

        /// <summary>
        /// With no filters, no type and -1 passed as the limit, every stored object of any type is
        /// enumerated.
        /// </summary>
        public IEnumerable<SystemEntry> GetObjects()
        {
            return GetObjects(null, EmptyArray<PropertyFilter>.Instance, -1);
        }

        public IEnumerable<SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(null, filters, topNumber);
        }

        public IEnumerable<string> GetObjectTypes()
        {
            return GetObjectTypes(-1);
        }

        /// <summary>
        /// Counts rows in the references table, although the lock is taken on the main table name,
        /// the same as for every other read of referenced data.
        /// </summary>
        public int GetReferencesCount(Guid rootObjectAnchor, string rootObjectType, string refAttrName)
        {
            var columnFilters = new[]
            {
                new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectIdColumn, rootObjectAnchor),
                new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectTypeColumn, rootObjectType),
                new EqualColumnFilter(ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn, refAttrName),
            };
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    return dbConnection.SelectCount(referencesTable.TableName, columnFilters);
                }
            }
        }

        public IEnumerable<SystemEntry> GetReferences(Guid rootObjectAnchor, string rootObjectType, string refAttrName)
        {
            return GetReferences(rootObjectAnchor, rootObjectType, refAttrName, EmptyArray<PropertyFilter>.Instance, -1);
        }
        
        /// <summary>
        /// This is an iterator, so the filter list, the connection and the shared lock are all
        /// deferred until enumeration starts. The connection and lock stay held until enumeration
        /// finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<SystemEntry> GetReferences(Guid rootObjectAnchor, string rootObjectType, string refAttrName, PropertyFilter[] filters, int topNumber)
        {
            var columnFilters = new List<ColumnFilter>(2 + filters.Length);
            columnFilters.Add(new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectIdColumn, rootObjectAnchor));
            columnFilters.Add(new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectTypeColumn, rootObjectType));
            columnFilters.Add(new EqualColumnFilter(ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn, refAttrName));
            // Property filters are turned into column filters on the serialized SystemEntry column
            // and ANDed with the root match.
            columnFilters.AddRange(filters.CreateSystemEntryColumnFilters(ConnectorSpaceReferencesTable.SystemEntryColumn));

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    // The limit is set on the connection, so it applies to the Select that
                    // follows.
                    dbConnection.SelectResultsLimit = topNumber;
                    foreach (var dataRecord in dbConnection.Select(referencesTable.TableName, ConnectorSpaceReferencesTable.SystemEntryColumn, columnFilters.ToArray()))
                    {
                        // Each row is deserialized back into a SystemEntry from the XML stored for
                        // the referenced object.
                        yield return XmlTools.CreateFromXmlString<SystemEntry>((string)dataRecord[ConnectorSpaceReferencesTable.SystemEntryColumn.Name]);
                    }
                }
            }
        }
        
        /// <summary>
        /// With no type given, the hash of the first row with this anchor is returned, whatever its
        /// type.
        /// </summary>
        public Guid GetPwdHash(string objectAnchor)
        {
            return GetPwdHash(objectAnchor, null);
        }

        public Guid GetPwdHash(string objectAnchor, string objectType)
        {
            // Anchors here are strings, while the main table uses Guid anchors.
            var objectIdColumnFilter = new List<ColumnFilter>(2) { new EqualColumnFilter(ConnectorSpacePwdHashTable.ObjectIdColumn, objectAnchor) };
            if (objectType != null)
            {
                objectIdColumnFilter.Add(new EqualColumnFilter(ConnectorSpacePwdHashTable.ObjectTypeColumn, objectType));
            }

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    // Only the hash column is selected, so column 0 is the hash. FirstOrDefault
                    // yields Guid.Empty when no row matches.
                    return dbConnection.Select(pwdhashTable.TableName, ConnectorSpacePwdHashTable.PwdHashColumn, objectIdColumnFilter.ToArray()).
                                        Select(r => r.GetGuid(0)).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Writes or replaces the hash for the anchor and type pair. With checkUtcTime set, the
        /// stored timestamp never moves backwards: if the row holds 10:00 and utcTime is 09:00,
        /// 10:00 is kept, but the hash is still overwritten.
        /// </summary>
        public void SetPwdHash(string objectAnchor, string objectType, Guid pwdHash, DateTime utcTime, bool checkUtcTime)
        {
            var filters = new[]
            {
                new EqualColumnFilter(ConnectorSpacePwdHashTable.ObjectIdColumn, objectAnchor),
                new EqualColumnFilter(ConnectorSpacePwdHashTable.ObjectTypeColumn, objectType),
            };

            var tabRecord = new TableRecord(pwdhashTable.Columns);
            tabRecord.SetColumnValue(ConnectorSpacePwdHashTable.ObjectIdColumn, objectAnchor);
            tabRecord.SetColumnValue(ConnectorSpacePwdHashTable.ObjectTypeColumn, objectType);
            tabRecord.SetColumnValue(ConnectorSpacePwdHashTable.PwdHashColumn, pwdHash);

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                // An exclusive lock keeps the timestamp read and the upsert together against other
                // holders of the same lock.
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    var timeUtc = utcTime;
                    if (checkUtcTime)
                    {
                        var curUtcTime =
                            dbConnection.Select(pwdhashTable.TableName, ConnectorSpacePwdHashTable.OriginalUtcTimeColumn, filters.ToArray())
                                        .Select(r => r.GetDateTime(0))
                                        .FirstOrDefault();
                        // A default DateTime means no row exists, so the given time is used.
                        if (!curUtcTime.Equals(default(DateTime)) && curUtcTime > utcTime)
                        {
                            timeUtc = curUtcTime;
                        }
                    }
                    tabRecord.SetColumnValue(ConnectorSpacePwdHashTable.OriginalUtcTimeColumn, timeUtc);
                    // Matches on anchor plus type: it updates the row when one exists and inserts
                    // one otherwise.
                    dbConnection.UpdateOrInsertTableRecord(pwdhashTable.TableName, tabRecord, new[] { ConnectorSpacePwdHashTable.ObjectIdColumn, ConnectorSpacePwdHashTable.ObjectTypeColumn });
                }
            }
        }

        /// <summary>
        /// Aggregates the statistics table, either across all types or for one type. The result
        /// maps column 0 to the run count, 1 to the average object count, 2 to the maximum, 3 to
        /// the count of the newest run by import date, and 4 to the latest import date. It returns
        /// null only when the query yields no row.
        /// </summary>
        public ImportedObjectsStats GetImportedObjectsStats(string objectType = null)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(statsTable.TableName, DbLockMode.Shared))
                {
                    // A null or empty type gives an empty clause, so neither the subquery nor the
                    // outer query is filtered.
                    var whereText = string.IsNullOrEmpty(objectType) ? string.Empty : " where [$ObjectsTypeColumn]=@objectType";
                    // The $ tokens are placeholders that QueryBuilder replaces with real table and
                    // column names. @objectType stays a SQL parameter.
                    var selectText = @"select COUNT(*), 
                                             AVG([$ObjectsCountColumn]), 
                                             MAX([$ObjectsCountColumn]), 
                                            (select TOP(1) [$ObjectsCountColumn] from [$StatsTable]" + whereText + @" order by [$ImportDateColumn] desc),
                                             MAX([$ImportDateColumn])
                                            from [$StatsTable]";
                    var sqlParams = new List<SqlParameter>(1);
                    if (!string.IsNullOrEmpty(objectType))
                    {
                        // The clause is appended to the outer query here, while the subquery
                        // already got it through concatenation above. This keeps the run count and
                        // the latest value scoped to the same type.
                        selectText += whereText;
                        sqlParams.Add(new SqlParameter("@objectType", objectType));
                    }
                    var builder = new QueryBuilder(selectText);
                    builder.AddParameter("$ObjectsCountColumn", ConnectorSpaceStatsTable.ObjectsCountColumn.Name);
                    builder.AddParameter("$StatsTable", statsTable.TableName);
                    builder.AddParameter("$ImportDateColumn", ConnectorSpaceStatsTable.ImportDateColumn.Name);
                    builder.AddParameter("$ObjectsTypeColumn", ConnectorSpaceStatsTable.ObjectTypeColumn.Name);

                    var query = builder.GetParametrizedQuery();

                    foreach (var statRecord in dbConnection.GetQueryResult(query, sqlParams.ToArray()))
                    {
                        // Returns on the first row, so any further rows are never read.
                        return new ImportedObjectsStats
                        {
                            ExecutionsCount = statRecord.GetInt32(0),
                            MeanValue = statRecord.GetInt32(1),
                            MaximumValue = statRecord.GetInt32(2),
                            LastValue = statRecord.GetInt32(3),
                            LastRunDate = statRecord.GetDateTime(4)
                        };
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Records one import run with its object count and the local time as the import date. Any
        /// exception is caught and logged at Info level, so a failed insert never reaches the
        /// caller.
        /// </summary>
        public void AddImportedObjectsStat(string objectType, int objectsCount)
        {
            try
            {
                using (var dbConnection = connectionProvider.CreateDbConnection())
                {
                    using (dbConnection.SetLock(statsTable.TableName, DbLockMode.Exclusive))
                    {
                        var tabRecord = new TableRecord(statsTable.Columns);
                        tabRecord.SetColumnValue(ConnectorSpaceStatsTable.ObjectTypeColumn, objectType);
                        tabRecord.SetColumnValue(ConnectorSpaceStatsTable.ObjectsCountColumn, objectsCount);
                        tabRecord.SetColumnValue(ConnectorSpaceStatsTable.ImportDateColumn, DateTime.Now);
                        dbConnection.InsertTableRecord(statsTable.TableName, tabRecord);
                    }
                }
            }
            catch (Exception ex)
            {
                log.InfoException(string.Format("Error while add license info for connection with id={0}", connectionId), ex);
            }
        }
        
        /// <summary>
        /// A null objectType means all types. This iterator defers building the filters, opening
        /// the connection and taking the lock until enumeration, and holds the lock until
        /// enumeration ends.
        /// </summary>
        public IEnumerable<SystemEntry> GetObjects(string objectType, PropertyFilter[] filters, int topNumber)
        {
            // The capacity covers the property filters plus one slot for the optional type filter.
            var columnFilters = new List<ColumnFilter>((objectType == null ? 0 : 1) + filters.Length);
            columnFilters.AddRange(filters.CreateSystemEntryColumnFilters(ConnectorSpaceTable.SystemEntryColumn));
            if (objectType != null)
            {
                columnFilters.Add(new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType));
            }
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    dbConnection.SelectResultsLimit = topNumber;
                    foreach (var dataRecord in dbConnection.Select(mainTable.TableName, ConnectorSpaceTable.SystemEntryColumn, columnFilters.ToArray()))
                    {
                        yield return XmlTools.CreateFromXmlString<SystemEntry>((string)dataRecord[ConnectorSpaceTable.SystemEntryColumn.Name]);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the distinct object types stored in the main table. The limit is set on the
        /// connection before the query runs.
        /// </summary>
        public IEnumerable<string> GetObjectTypes(int topNumber)
        {
            // The $ tokens are replaced with the real column and table names before execution.
            var builder = new QueryBuilder("select distinct [$objectType] from [$table]");
            builder.AddParameter("$objectType", ConnectorSpaceTable.ObjectTypeColumn.Name);
            builder.AddParameter("$table", mainTable.TableName);

            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    dbConnection.SelectResultsLimit = topNumber;
                    foreach (var dataRecord in dbConnection.GetQueryResult(builder.GetParametrizedQuery()))
                    {
                        yield return (string)dataRecord[ConnectorSpaceTable.ObjectTypeColumn.Name];
                    }
                }
            }
        }

        /// <summary>
        /// The manager reads the stored context under a shared lock on the main table, so it cannot
        /// interleave with LoadDataFromImportStorage, which writes under an exclusive one.
        /// </summary>
        public ImportedDataContext GetContext(string objectType)
        {
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    return manager.GetContext(connectionId, objectType, dbConnection);
                }
            }
        }

        /// <summary>
        /// Replaces every stored object of one type with the contents of an import storage. The
        /// storage must belong to this connection and type, with types compared case-insensitively,
        /// and must be a concrete ImportExecutionStorage. Otherwise InvalidOperationException is
        /// thrown before any database work.
        /// </summary>
        public void LoadDataFromImportStorage(string objectType, IImportExecutionStorage storage)
        {
            if (storage.ConnectionId != connectionId || !string.Equals(storage.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException();
            }
            var importStm = storage as ImportExecutionStorage;
            if (importStm == null)
            {
                throw new InvalidOperationException();
            }
            using (var dbConnection = connectionProvider.CreateDbConnection())
            {
                using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    using (var t = dbConnection.BeginTransaction())
                    {
                        // Clears the type's rows first, so the data the storage writes next
                        // becomes the full content for that type.
                        dbConnection.DeleteFrom(mainTable.TableName, new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType));
                        // The storage writes through this instance on the same connection, inside
                        // the open transaction. It returns the context that is then saved.
                        var context = importStm.SaveDataToConnectorSpace(this, dbConnection);
                        manager.SaveContext(connectionId, objectType, context, dbConnection);
                        // The delete, the writes and the saved context are committed together.
                        t.Commit();
                    }
                }
            }
        }
        
        /// <summary>
        /// The main table is created before the tables whose definitions were built from it.
        /// </summary>
        internal void CreateTables(IQcDbConnection dbConnection)
        {
            dbConnection.CreateTable(mainTable);
            dbConnection.CreateTable(referencesTable);
            dbConnection.CreateTable(pwdhashTable);
            dbConnection.CreateTable(statsTable);
        }

        /// <summary>
        /// The tables built from the main table are dropped before it; the stats table is dropped
        /// last.
        /// </summary>
        internal void DropTables(IQcDbConnection dbConnection)
        {
            dbConnection.DropTable(pwdhashTable);
            dbConnection.DropTable(referencesTable);
            dbConnection.DropTable(mainTable);
            dbConnection.DropTable(statsTable);
        }

        internal ConnectorSpaceTable MainTable
        {
            get { return mainTable; }
        }

        internal ConnectorSpaceReferencesTable ReferencesTable
        {
            get { return referencesTable; }
        }


        /// <summary>
        /// Copies one type's objects, and optionally their references, into an import storage's
        /// tables using server-side insert-select statements. The caller supplies the connection,
        /// and the method takes a shared lock on it itself. It returns the context the manager
        /// holds for this type.
        /// </summary>
        internal ImportedDataContext CopyDataToStorage(string objectType, ImportExecutionStorage targetStorage, bool copyReferences, bool setIsImportedLastRun, IQcDbConnection dbConnection)
        {
            var builder = new QueryBuilder(@"insert into [$targetTable] ($targetColumnsList) select $sourceColumnsList from [$sourceTable] where $objectTypeColumn = @objectType");
            builder.AddParameter("$sourceTable", mainTable.TableName);
            builder.AddParameter("$objectTypeColumn", ConnectorSpaceTable.ObjectTypeColumn.Name);
            builder.AddParameter("$targetTable", targetStorage.ImportTable.TableName);

            // When set, every copied row gets the constant 1 in the target's last-run flag column.
            // Otherwise that column is left out of the insert.
            if (setIsImportedLastRun)
            {
                builder.AddParameter("$sourceColumnsList", string.Format("{0},{1}, 1 as {2}", ConnectorSpaceTable.ObjectIdColumn.Name, ConnectorSpaceTable.SystemEntryColumn.Name, ImportDataTable.IsImportedInLastRunColumn.Name));
                builder.AddParameter("$targetColumnsList", string.Format("{0},{1},{2}", ImportDataTable.ObjectIdColumn.Name, ImportDataTable.SystemEntryColumn.Name, ImportDataTable.IsImportedInLastRunColumn.Name));
            }
            else
            {
                builder.AddParameter("$sourceColumnsList", string.Format("{0},{1}", ConnectorSpaceTable.ObjectIdColumn.Name, ConnectorSpaceTable.SystemEntryColumn.Name));
                builder.AddParameter("$targetColumnsList", string.Format("{0},{1}", ImportDataTable.ObjectIdColumn.Name, ImportDataTable.SystemEntryColumn.Name));
            }

            // Two statements: the first copies each object's loaded reference attributes, and the
            // second copies reference rows whose root object has this type and exists in the main
            // table.
            var refBuilder = new QueryBuilder(@"insert into [$targetLoadedReferencesTable] ($targetLoadedReferencesColumnsList) select $sourceLoadedReferencesColumnsList from [$sourceTable] where $objectTypeColumn = @objectType
                  insert into [$targetReferencesTable] ($targetReferencesColumnsList) select $sourceReferencesColumnsList from [$sourceReferencesTable] t1
                        inner join [$sourceTable] t2 on t1.$rootObjectIdColumn = t2.$objectIdColumn and t1.$rootObjectTypeColumn = @objectType and t2.$objectTypeColumn = @objectType
                ");

            refBuilder.AddParameter("$sourceTable", mainTable.TableName);
            refBuilder.AddParameter("$objectIdColumn", ConnectorSpaceTable.ObjectIdColumn.Name);
            refBuilder.AddParameter("$objectTypeColumn", ConnectorSpaceTable.ObjectTypeColumn.Name);
            refBuilder.AddParameter("$targetLoadedReferencesTable", targetStorage.LoadedReferencesTable.TableName);
            refBuilder.AddParameter("$sourceLoadedReferencesColumnsList", string.Format("{0},{1}", ConnectorSpaceTable.ObjectIdColumn.Name, ConnectorSpaceTable.LoadedRefAttrsColumn.Name));
            refBuilder.AddParameter("$targetLoadedReferencesColumnsList", string.Format("{0},{1}", LoadedReferencesTable.ObjectIdColumn.Name, LoadedReferencesTable.LoadedRefAttrsColumn.Name));
            refBuilder.AddParameter("$sourceReferencesTable", referencesTable.TableName);
            refBuilder.AddParameter("$targetReferencesTable", targetStorage.ReferencesTable.TableName);
            refBuilder.AddParameter("$rootObjectIdColumn", ConnectorSpaceReferencesTable.RootObjectIdColumn.Name);
            refBuilder.AddParameter("$rootObjectTypeColumn", ConnectorSpaceReferencesTable.RootObjectTypeColumn.Name);
            refBuilder.AddParameter("$sourceReferencesColumnsList", string.Format("t1.{0},t1.{1},t1.{2},t1.{3},t1.{4}",
                                                                       ConnectorSpaceReferencesTable.RootObjectIdColumn.Name,
                                                                       ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn.Name,
                                                                       ConnectorSpaceReferencesTable.ObjectIdColumn.Name,
                                                                       ConnectorSpaceReferencesTable.ObjectTypeColumn.Name,
                                                                       ConnectorSpaceReferencesTable.SystemEntryColumn.Name));
            refBuilder.AddParameter("$targetReferencesColumnsList", string.Format("{0},{1},{2},{3},{4}",
                                                                       ImportedReferencesTable.RootObjectIdColumn.Name,
                                                                       ImportedReferencesTable.ReferenceAttributeNameColumn.Name,
                                                                       ImportedReferencesTable.ObjectIdColumn.Name,
                                                                       ImportedReferencesTable.ObjectTypeColumn.Name,
                                                                       ImportedReferencesTable.SystemEntryColumn.Name));

            var mainQuery = builder.GetParametrizedQuery();
            var referencesQuery = refBuilder.GetParametrizedQuery();

            // Both batches are sent as one command and share the single @objectType parameter.
            var allQuery = copyReferences ? mainQuery + "\r\n" + referencesQuery : mainQuery;

            // One parameter value serves every @objectType occurrence in the combined text.
            var sqlParameters = new[] { new SqlParameter("@objectType", objectType) };
            using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
            {
                dbConnection.ExecuteNonQuery(allQuery, sqlParameters);
                return manager.GetContext(connectionId, objectType, dbConnection);
            }
        }

        /// <summary>
        /// Lets callers that hold their own connection take the same shared lock the public readers
        /// use; the caller must dispose it to release the lock.
        /// </summary>
        internal IQcDbLock SetReadLock(IQcDbConnection dbConnection)
        {
            return dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared);
        }

        /// <summary>
        /// Runs on a connection and lock the caller already holds. Both anchor and type must match,
        /// and null or empty XML gives null.
        /// </summary>
        private SystemEntry GetObject(Guid objectAnchor, string objectType, IQcDbConnection dbConnection)
        {
            var columnFilters = new[]
            {
                new EqualColumnFilter(ConnectorSpaceTable.ObjectIdColumn, objectAnchor),
                new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType)
            };
            var xmlString = dbConnection.SelectScalar<string>(mainTable.TableName, ConnectorSpaceTable.SystemEntryColumn, columnFilters);
            if (!string.IsNullOrEmpty(xmlString))
            {
                return XmlTools.CreateFromXmlString<SystemEntry>(xmlString);
            }
            return null;
        }

        /// <summary>
        /// The type column comes from the entry, and the entry is stored as its XML representation.
        /// There is no duplicate check; public AddObject does that before calling this.
        /// </summary>
        private void AddObject(Guid objectAnchor, SystemEntry newObject, IQcDbConnection dbConnection)
        {
            var record = new TableRecord(mainTable.Columns);
            record.SetColumnValue(ConnectorSpaceTable.ObjectIdColumn, objectAnchor);
            record.SetColumnValue(ConnectorSpaceTable.ObjectTypeColumn, newObject.ObjectType);
            record.SetColumnValue(ConnectorSpaceTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(newObject));
            dbConnection.InsertTableRecord(mainTable.TableName, record);
        }

        /// <summary>
        /// Deletes by anchor and type on the caller's connection, without a lock or transaction of
        /// its own.
        /// </summary>
        private void RemoveObject(Guid objectAnchor, string objectType, IQcDbConnection dbConnection)
        {
            var columnFilters = new[]
            {
                new EqualColumnFilter(ConnectorSpaceTable.ObjectIdColumn, objectAnchor),
                new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType)
            };
            dbConnection.DeleteFrom(mainTable.TableName, columnFilters);
        }
        
        /// <summary>
        /// Used only by AddImportedObjectsStat to log the failures it catches.
        /// </summary>
        private static  readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
