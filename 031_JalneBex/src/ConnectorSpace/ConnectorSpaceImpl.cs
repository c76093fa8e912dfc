/*
 * Stores and queries the system entries of one connection, serialized as XML in a main table,
 * together with their reference entries in a second table. Each public method opens its own
 * database connection and takes a lock named after the main table: exclusive for writes, shared
 * for reads, including reads of the references table. Writes that need more than one step (update,
 * and reload from an import storage) run inside a transaction on that connection. The internal
 * members work on a connection the caller supplies, so they can take part in the caller's lock and
 * transaction: creating and dropping the tables, and copying one object type into an import
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using NLog;
using JalneBex.Common;
using JalneBex.ConnectorModel;
using JalneBex.ExecutionStorage;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;
using JalneBex.QcProjects.TableManagers;
using JalneBex.ServiceModel;

namespace JalneBex.ConnectorSpace
{
    /// <summary>
    /// Both tables are derived from the connection id passed to the constructor. Every lock is
    /// taken on the main table's name, so readers and writers of one connector space share a single
    /// lock.
    /// </summary>
    internal class ConnectorSpaceImpl : IConnectorSpace
    {
        #region Class fields

        /// <summary>
        /// Holds one row per object: its anchor id, its object type and its XML-serialized entry.
        /// </summary>
        private readonly ConnectorSpaceTable mainTable;
        /// <summary>
        /// Rows are keyed by the root object's id, the root object's type and the reference
        /// attribute name, and each row carries the referenced entry as XML.
        /// </summary>
        private readonly ConnectorSpaceReferencesTable referencesTable;
        private readonly Guid connectionId;
        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly ConnectorSpaceManager manager;

        #endregion

        #region Constructors

        public ConnectorSpaceImpl(
            Guid connectionId,
            ConnectorSpaceManager manager,
            IQcDbConnectionProvider connectionProvider)
        {
            // The references table is built from the main table, so the main table has to exist
            // first.
            mainTable = new ConnectorSpaceTable(connectionId);
            referencesTable = new ConnectorSpaceReferencesTable(mainTable);
            this.connectionId = connectionId;
            this.manager = manager;
            this.connectionProvider = connectionProvider;
        }

        #endregion

        #region IConnectorSpace Members

        public Guid ConnectionId
        {
            get { return connectionId; }
        }

        /// <summary>
        /// A new wrapper is created on each call, bound to this instance and the given type.
        /// Nothing is cached.
        /// </summary>
        public IConnectorSubSpace GetSubSpace(string objectType)
        {
            return new ConnectorSubSpace(objectType, this);
        }

        /// <summary>
        /// Insert-if-absent. If an object with the same anchor and type already exists, the call
        /// does nothing. The existence check and the insert happen under the same exclusive lock,
        /// so no other caller using this lock can insert the same object between them.
        /// </summary>
        public void AddObject(SystemEntry newObject)
        {
            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                using (
                    IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                        var origObject = GetObject(newObject.ObjectId.AsAnchor(), newObject.ObjectType, c);
                        if (origObject == null)
                        {
                            AddObject(newObject, c);
                        }
                }
            }
        }

        /// <summary>
        /// The identifier is reduced to its anchor Guid, which is what the main table stores as the
        /// object id.
        /// </summary>
        public void UpdateObject(QcObjectIdentifier objectId, SystemEntry updatedObject)
        {
            UpdateObject(objectId.AsAnchor(), updatedObject);
        }

        /// <summary>
        /// Acts as an upsert. It deletes any row matching the anchor and the updated object's type,
        /// then inserts the new entry. If no row existed, the delete removes nothing and the insert
        /// still happens. Both steps share one transaction, and Commit is reached only after both
        /// succeed.
        /// </summary>
        public void UpdateObject(Guid objectAnchor, SystemEntry updatedObject)
        {
            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                using (
                    IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    using (IQcDbTransaction dbt = c.BeginTransaction())
                    {
                        // The type used for the delete comes from updatedObject. If the stored row
                        // has a different type, it is not removed, and a second row is added for
                        // the new type.
                        RemoveObject(objectAnchor, updatedObject.ObjectType, c);
                        AddObject(updatedObject, c);
                        dbt.Commit();
                    }
                }
            }
        }

        public void RemoveObject(QcObjectIdentifier objectId, string objectType)
        {
            RemoveObject(objectId.AsAnchor(), objectType);
        }

        /// <summary>
        /// Deletes by anchor and type together. A row with the same anchor but another type stays
        /// in place.
        /// </summary>
        public void RemoveObject(Guid objectAnchor, string objectType)
        {
            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                using (
                    IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    RemoveObject(objectAnchor, objectType, c);
                }
            }
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public SystemEntry GetObject(QcObjectIdentifier objectId, string objectType)
        {
            return GetObject(objectId.AsAnchor(), objectType);
        }

        /// <summary>
        /// Returns null when no matching row exists or the stored XML is empty. See the private
        /// overload.
        /// </summary>
        public SystemEntry GetObject(Guid objectAnchor, string objectType)
        {
            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                using (IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    SystemEntry result = GetObject(objectAnchor, objectType, c);
                    return result;
                }
            }
        }

        /// <summary>
        ///   Returns total count of objects in ConnectorSpace
        /// </summary>
        public int GetObjectsCount()
        {
            // A null type selects the unfiltered count branch below, so this counts every row in
            // the main table.
            return GetObjectsCount(null);
        }

        /// <summary>
        ///   Returns count of objects with specified type
        /// </summary>
        public int GetObjectsCount(string objectType)
        {
            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                using (IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    // A non-null type is matched on the object type column only. Property values
                    // are not considered.
                    return objectType != null
                               ? c.SelectCount(
                                   mainTable.TableName,
                                   new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType))
                               : c.SelectCount(mainTable.TableName);
                }
            }
        }

        /// <summary>
        ///   Returns all objects from ConnectorSpace
        /// </summary>
        public IEnumerable<SystemEntry> GetObjects()
        {
            // Passes a null type (all types), no property filters and a limit of -1 to the general
            // overload.
            return GetObjects(null, EmptyArray<PropertyFilter>.Instance, -1);
        }

        /// <summary>
        ///   Returns objects from ConnectorSpace with filtering and a result limit
        /// </summary>
        public IEnumerable<SystemEntry> GetObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(null, filters, topNumber);
        }

        /// <summary>
        ///   Returns count of references objects for specified object and specified reference attribute
        /// </summary>
        public int GetReferencesCount(QcObjectIdentifier rootEntryId, string rootObjectType, string refAttrName)
        {
            // All three filters must match, so the count is for one attribute of one root object
            // of one type. Example: root X, type "group", attribute "member" counts only the rows
            // stored under that exact triple.
            EqualColumnFilter[] filters = {
                                              
                                              new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectIdColumn, rootEntryId.AsAnchor()),
                                              new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectTypeColumn, rootObjectType),
                                              new EqualColumnFilter(ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn, refAttrName),
                                          };

            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                // The lock is taken on the main table's name even though only the references table
                // is read. This keeps reference reads ordered with the main-table writers.
                using (IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    return c.SelectCount(referencesTable.TableName, filters);
                }
            }
        }

        /// <summary>
        ///   Returns referenced objects for specified object and specified reference attribute
        /// </summary>
        public IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string rootObjectType, string refAttrName)
        {
            return GetReferences(rootEntryId, rootObjectType, refAttrName, EmptyArray<PropertyFilter>.Instance, -1);
        }

        /// <summary>
        ///   Returns referenced objects for specified object and specified reference attribute with filtering and a result limit
        /// </summary>
        public IEnumerable<SystemEntry> GetReferences(
            QcObjectIdentifier rootEntryId,
            string rootObjectType,
            string refAttrName,
            PropertyFilter[] filters,
            int topNumber)
        {
            // Because this is an iterator, none of the body runs until enumeration starts. A null
            // filters array therefore fails on the first MoveNext, not at the call.
            var columnFilters = new List<ColumnFilter>(2 + filters.Length);

            columnFilters.Add(
                new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectIdColumn, rootEntryId.AsAnchor()));
            columnFilters.Add(
                new EqualColumnFilter(ConnectorSpaceReferencesTable.RootObjectTypeColumn, rootObjectType));
            columnFilters.Add(
                new EqualColumnFilter(ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn, refAttrName));
            // Property filters are turned into column filters against the serialized entry column
            // of the references table. They are combined with the three key filters passed in the
            // same array.
            columnFilters.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters,
                                                                                    ConnectorSpaceReferencesTable.
                                                                                        SystemEntryColumn));
            // The connection and the shared lock are opened lazily and stay held while the caller
            // enumerates. They are released when enumeration finishes or the enumerator is
            // disposed, so callers should not leave it half-read.
            IQcDbConnection connection = connectionProvider.CreateDbConnection();

            using (connection)
            {
                using (
                    IQcDbLock dbLock = connection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    // The limit is set on the connection before the Select call so that it applies
                    // to this query.
                    connection.SelectResultsLimit = topNumber;
                    foreach (IDataRecord record in connection.Select(
                        referencesTable.TableName,
                        ConnectorSpaceReferencesTable.SystemEntryColumn, columnFilters.ToArray()))
                    {
                        // Each row's XML is deserialized into a new SystemEntry as it is yielded.
                        // Nothing is buffered.
                        yield return
                            XmlTools.CreateFromXmlString<SystemEntry>((string) record[
                                 ConnectorSpaceReferencesTable.SystemEntryColumn.Name]);
                    }
                }
            }
        }


        /// <summary>
        ///   Returns objects from ConnectorSpace filtered by type with a result limit
        /// </summary>
        public IEnumerable<SystemEntry> GetObjects(
            string objectType,
            PropertyFilter[] filters,
            int topNumber)
        {
            // Capacity is the number of property filters plus one when a type filter will be
            // added.
            var columnFilters =
                new List<ColumnFilter>((objectType == null ? 0 : 1) + filters.Length);

            columnFilters.AddRange(
                ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, ConnectorSpaceTable.SystemEntryColumn));

            // A null type means no type restriction, so the query searches across all object
            // types.
            if (objectType != null)
            {
                columnFilters.Add(
                    new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType));
            }

            // As with GetReferences, the connection and lock are acquired only on the first
            // MoveNext and remain held for the whole enumeration.
            var connection = connectionProvider.CreateDbConnection();

            using (connection)
            {
                using (
                    IQcDbLock dbLock = connection.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    connection.SelectResultsLimit = topNumber;
                    foreach (
                        IDataRecord record in connection.Select(
                            mainTable.TableName,
                            ConnectorSpaceTable.SystemEntryColumn,
                            columnFilters.ToArray()))
                    {
                        yield return
                            XmlTools.CreateFromXmlString<SystemEntry>((string) record[ConnectorSpaceTable.SystemEntryColumn.Name]);
                    }
                }
            }
        }

        /// <summary>
        ///   Returns context for specified object type
        /// </summary>
        public ImportContext GetContext(string objectType)
        {
            // The manager reads the context through this connection while the shared lock is held,
            // so it cannot interleave with a reload of the same space.
            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                using (
                    IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Shared))
                {
                    return manager.GetContext(connectionId, objectType, c);
                }
            }
        }

        /// <summary>
        /// Replaces every stored object of the given type with the content of the import storage.
        /// The storage must belong to this connection, and its object type must equal objectType
        /// ignoring case (for example "User" and "user" both pass). It must also be the concrete
        /// ImportExecutionStorage, because it writes through SaveDataToConnectorSpace.
        /// </summary>
        public void LoadDataFromImportStorage(string objectType, IImportExecutionStorage storage)
        {
            if (storage.ConnectionId != connectionId ||
                !string.Equals(storage.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException();
            }
            ImportExecutionStorage importStorage = storage as ImportExecutionStorage;
            if (importStorage == null)
            {
                throw new InvalidOperationException();
            }

            using (IQcDbConnection c = connectionProvider.CreateDbConnection())
            {
                using (
                    IQcDbLock dbLock = c.SetLock(mainTable.TableName, DbLockMode.Exclusive))
                {
                    using (IQcDbTransaction dbTran = c.BeginTransaction())
                    {
                        // Existing main-table rows of this type are deleted first, so the
                        // storage's rows replace them rather than being added next to them.
                        c.DeleteFrom(
                            mainTable.TableName, new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType));
                        // The storage writes through the same connection c, so its inserts belong
                        // to dbTran. The context it returns is saved in the same transaction, so
                        // data and context are committed together.
                        ImportContext context = importStorage.SaveDataToConnectorSpace(this, c);
                        manager.SaveContext(connectionId, objectType, context, c);
                        dbTran.Commit();
                    }
                }
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Writes the id, type and XML columns only. LoadedRefAttrsColumn is left as the
        /// TableRecord default. There is no existence check here; callers either check first
        /// (AddObject) or delete first (UpdateObject).
        /// </summary>
        private void AddObject(SystemEntry newObject, IQcDbConnection dbConnection)
        {
            TableRecord record = new TableRecord(mainTable.Columns);
            record.SetColumnValue(ConnectorSpaceTable.ObjectIdColumn, newObject.ObjectId.AsAnchor());
            record.SetColumnValue(ConnectorSpaceTable.ObjectTypeColumn, newObject.ObjectType);
            record.SetColumnValue(ConnectorSpaceTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(newObject));
            dbConnection.InsertTableRecord(mainTable.TableName, record);
        }

        /// <summary>
        /// Matches on both anchor and type. Deleting a row that does not exist is not an error.
        /// </summary>
        private void RemoveObject(Guid objectAnchor, string objectType, IQcDbConnection dbConnection)
        {
            EqualColumnFilter[] filters = {
                                              new EqualColumnFilter(ConnectorSpaceTable.ObjectIdColumn, objectAnchor),
                                              new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType)
                                          };
            dbConnection.DeleteFrom(mainTable.TableName, filters);
        }

        #endregion

        #region Internal members

        /// <summary>
        /// The main table is created before the references table and dropped after it. This is the
        /// same dependency order the constructor uses when it builds one from the other.
        /// </summary>
        internal void CreateTables(IQcDbConnection dbConnection)
        {
            dbConnection.CreateTable(mainTable);
            dbConnection.CreateTable(referencesTable);
        }

        internal void DropTables(IQcDbConnection dbConnection)
        {
            dbConnection.DropTable(referencesTable);
            dbConnection.DropTable(mainTable);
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
        /// Copies every row of one object type, plus its references, from the connector space into
        /// the import storage's tables in one SQL batch. It uses the caller's connection, so the
        /// copy can run inside the caller's transaction.
        /// </summary>
        internal ImportContext CopyDataToStorage(
            string objectType,
            ImportExecutionStorage targetStorage,
            IQcDbConnection dbConnection)
        {
            
            // The $tokens are replaced with table and column names by QueryBuilder, while the
            // object type is sent separately as the SQL parameter @objectType. The second
            // statement copies only references whose root type is objectType and whose root id
            // matches a main row of that type.
            var queryBuilder = new QueryBuilder(@"insert into [$targetTable] ($targetColumnsList) select $sourceColumnsList from [$sourceTable] where $objectTypeColumn = @objectType
                  insert into [$targetReferencesTable] ($targetReferencesColumnsList) select $sourceReferencesColumnsList from [$sourceReferencesTable] t1
                        inner join [$sourceTable] t2 on t1.$rootObjectIdColumn = t2.$objectIdColumn and t1.$rootObjectTypeColumn = @objectType and t2.$objectTypeColumn = @objectType
                ");
            queryBuilder.AddParameter(
                "$objectTypeColumn",
                ConnectorSpaceTable.ObjectTypeColumn.Name);
            queryBuilder.AddParameter(
                "$rootObjectIdColumn",
                ConnectorSpaceReferencesTable.RootObjectIdColumn.Name);
            queryBuilder.AddParameter(
                "$rootObjectTypeColumn",
                ConnectorSpaceReferencesTable.RootObjectTypeColumn.Name);
            queryBuilder.AddParameter(
                "$objectIdColumn",
                ConnectorSpaceTable.ObjectIdColumn.Name);
            queryBuilder.AddParameter("$sourceTable", mainTable.TableName);
            queryBuilder.AddParameter("$targetTable", targetStorage.ImportTable.TableName);
            // The source and target column lists must line up position by position: object id,
            // serialized entry, loaded reference attributes.
            queryBuilder.AddParameter(
                "$sourceColumnsList",
                string.Format(
                    "{0},{1},{2}",
                    ConnectorSpaceTable.ObjectIdColumn.Name,
                    ConnectorSpaceTable.SystemEntryColumn.Name,
                    ConnectorSpaceTable.LoadedRefAttrsColumn.Name));
            queryBuilder.AddParameter(
                "$targetColumnsList",
                string.Format(
                    "{0},{1},{2}",
                    ImportDataTable.ObjectIdColumn.Name,
                    ImportDataTable.SystemEntryColumn.Name,
                    ImportDataTable.LoadedRefAttrsColumn.Name));
            queryBuilder.AddParameter("$sourceReferencesTable", referencesTable.TableName);
            queryBuilder.AddParameter("$targetReferencesTable", targetStorage.ReferencesTable.TableName);
            // Five columns are copied in the order root id, attribute name, referenced id,
            // referenced type, entry, matching the target list below. The root type is used only
            // for filtering and is not copied.
            queryBuilder.AddParameter(
                "$sourceReferencesColumnsList",
                string.Format("t1.{0},t1.{1},t1.{2},t1.{3},t1.{4}",
                              ConnectorSpaceReferencesTable.RootObjectIdColumn.Name,
                              ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn.Name,
                              ConnectorSpaceReferencesTable.ObjectIdColumn.Name,
                              ConnectorSpaceReferencesTable.ObjectTypeColumn.Name,
                    ConnectorSpaceReferencesTable.SystemEntryColumn.Name));
            queryBuilder.AddParameter(
                "$targetReferencesColumnsList",
                string.Format(
                    "{0},{1},{2},{3},{4}",
                    ImportedReferencesTable.RootObjectIdColumn.Name,
                    ImportedReferencesTable.ReferenceAttributeNameColumn.Name,
                    ImportedReferencesTable.ObjectIdColumn.Name,
                    ImportedReferencesTable.ObjectTypeColumn.Name,
                    ImportedReferencesTable.SystemEntryColumn.Name));

            string query = queryBuilder.GetParametrizedQuery();

            var parameters = new[] {new SqlParameter("@objectType", objectType)};

            // The shared lock is held across both the copy and the context read, so a concurrent
            // reload of this space cannot change the data between them.
            using (dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared))
            {
                dbConnection.ExecuteNonQuery(query, parameters);
                return manager.GetContext(connectionId, objectType, dbConnection);
            }
        }

        /// <summary>
        /// Returns the lock without releasing it. The caller owns it and must dispose it to release
        /// it.
        /// </summary>
        internal IQcDbLock SetReadLock(IQcDbConnection dbConnection)
        {
            return dbConnection.SetLock(mainTable.TableName, DbLockMode.Shared);
        }

        /// <summary>
        /// Runs on the caller's connection and takes no lock itself, so the callers hold the
        /// main-table lock. SelectScalar returns the entry column of the matching row, filtered on
        /// both anchor and type.
        /// </summary>
        private SystemEntry GetObject(Guid objectAnchor, string objectType, IQcDbConnection dbConnection)
        {
            EqualColumnFilter[] filters = {
                                              new EqualColumnFilter(ConnectorSpaceTable.ObjectIdColumn, objectAnchor),
                                              new EqualColumnFilter(ConnectorSpaceTable.ObjectTypeColumn, objectType)
                                          };
            string systemEntryStr = dbConnection.SelectScalar<string>(
                mainTable.TableName,
                ConnectorSpaceTable.SystemEntryColumn,
                filters);

            // A missing row or an empty string both yield null, which is what AddObject uses to
            // decide whether to insert.
            if (!string.IsNullOrEmpty(systemEntryStr))
            {
                return XmlTools.CreateFromXmlString<SystemEntry>(systemEntryStr);
            }
            return null;
        }

        #endregion
    }
}
