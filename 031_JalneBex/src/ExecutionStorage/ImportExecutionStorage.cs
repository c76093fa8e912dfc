/*
 * Keeps one connection's imported objects and their reference lists in database tables, together
 * with one import cookie per connection. Objects are stored as serialized SystemEntry XML, and
 * reference lists are stored per root object and attribute. Most operations open their own
 * connection from the provider and dispose it when they finish. The row-returning queries are
 * iterators, so their connection stays open only while the caller enumerates. Object reads and
 * counts all pass through one filter builder, which turns the imported-in-last-run and filtered
 * flags into null checks on those columns. An import context combines the stored cookie with the
 * connection's scope, its import attributes and its filter for this object type, and it is rebuilt
 * after each bulk copy into another storage or into the connector space.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using NLog;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.ConnectorModel;
using JalneBex.ConnectorSpace;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects;
using JalneBex.QcProjects.BulkInsert;
using JalneBex.QcProjects.TableManagers;
using JalneBex.QcProjects.Tables;
using JalneBex.ServiceModel;

namespace JalneBex.ExecutionStorage
{
    internal class ImportExecutionStorage : IImportExecutionStorage
    {
        /// <summary>
        /// Shared by all instances; it is not written to anywhere in the code shown here.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly Connection connection;
        private readonly string objectType;
        /// <summary>
        /// The attribute list is passed unchanged into every ImportContext built by
        /// GetImportContext.
        /// </summary>
        private readonly QcAttributeNameCollection attributesForImport;
        private readonly ImportDataTable importDataTable;
        private readonly ImportedReferencesTable referencesTable;
        private readonly ImportCookiesTable importCookiesTable;

        /// <summary>
        /// Each database-touching call gets a fresh connection from this provider, so no connection
        /// is held between calls.
        /// </summary>
        private readonly IQcDbConnectionProvider connectionProvider;

        #region Init

        public ImportExecutionStorage(Connection connection, string objectType, QcAttributeNameCollection attributesForImport, ImportDataTable importDataTable, ImportedReferencesTable referencesTable, ImportCookiesTable importCookiesTable, IQcDbConnectionProvider connectionProvider)
        {
            this.connection = connection;
            this.objectType = objectType;
            this.attributesForImport = attributesForImport;
            this.importDataTable = importDataTable;
            this.referencesTable = referencesTable;
            this.importCookiesTable = importCookiesTable;
            this.connectionProvider = connectionProvider;
        }

        #endregion

        #region IImportExecutionStorage Members

        public Guid ConnectionId
        {
            get
            {
                return connection.Id;
            }
        }

        public string ObjectType
        {
            get
            {
                return objectType;
            }
        }

        /// <summary>
        /// Each read of this property opens a new connection, reads the cookie row and disposes the
        /// connection. Repeated reads therefore reflect the latest saved cookie.
        /// </summary>
        public ImportContext ContextForImport
        {
            get
            {
                using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
                {
                    return GetImportContext(dbConnection);
                }
            }
        }

        /// <summary>
        /// Both importers receive this storage and the same provider, so they write into the tables
        /// this instance reads from.
        /// </summary>
        public IImporter CreateFullModeImporter()
        {
            return new FullModeImporter(this, connectionProvider);
        }

        public IImporter CreateDeltaModeImporter()
        {
            return new DeltaModeImporter(this, connectionProvider);
        }

        /// <summary>
        /// The order of steps matters here. The code first checks the attribute is not yet loaded,
        /// then bulk-inserts the references, and only then records the attribute name. If the bulk
        /// insert throws, the name is never saved, so a retry does not hit the already-loaded
        /// exception.
        /// </summary>
        public void ImportReferences(SystemEntry rootEntry, string refAttrName, IEnumerable<SystemEntry> references)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                Guid rootEntryAnchor = rootEntry.ObjectId.AsAnchor();
                // The list comes from the root object's row in the import table. A missing row or
                // an empty column gives null, which is replaced by an empty collection.
                QcAttributeNameCollection loadedAttributes = GetLoadedReferenceAttributes(dbConnection, rootEntryAnchor);
                if (loadedAttributes == null)
                {
                    loadedAttributes = new QcAttributeNameCollection();
                }
                if (loadedAttributes.Contains(refAttrName))
                {
                    // Loading the same reference attribute twice for one root is refused, because
                    // the first rows are already in the references table and would be duplicated.
                    throw new InvalidOperationException(string.Format("References for '{0} attribute is already loaded.", refAttrName));
                }

                // The converter is bound to this root entry and attribute name, so every inserted
                // row carries the root's anchor and the attribute name alongside the referenced
                // entry.
                using (IBulkInsert<SystemEntry> bulkInsert = dbConnection.CreateBulkInserter<SystemEntry>(referencesTable, ImportedDataConverter.GetReferencesConverter(referencesTable, rootEntry, refAttrName)))
                {
                    // Rows are sent in batches of 1000; the timeout value is passed to the bulk
                    // inserter as it stands.
                    bulkInsert.BatchSize = 1000;
                    bulkInsert.BulkInsertTimeout = 6000;
                    bulkInsert.WriteToServer(new InternalAsyncIterator<SystemEntry>(references));
                }

                loadedAttributes.Add(refAttrName);
                // The whole collection, including the new name, is serialized and written back,
                // replacing the previous value in the root row.
                SaveLoadedReferenceAttributes(dbConnection, rootEntryAnchor, loadedAttributes);
            }
        }

        /// <summary>
        /// Looks only at rows whose IsFiltered column is null, groups them by anchor and takes at
        /// most one anchor that occurs more than once. For example, if three unfiltered rows share
        /// an anchor and the fourth is unique, that shared anchor is returned and the check throws.
        /// </summary>
        public void CheckAnchorUniquiness()
        {
            string query = string.Format("select top 1 [{1}] from [{0}] where [{2}] is null group by [{1}] having COUNT([{1}]) > 1",
                importDataTable.TableName, ImportDataTable.ObjectIdColumn.Name, ImportDataTable.IsFilteredColumn.Name);
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // FirstOrDefault turns "no duplicate found" into Guid.Empty, which the next test
                // treats as success.
                Guid anchorValue = dbConnection.GetQueryResult(query).Select((IDataRecord record) => (Guid)record[ImportDataTable.ObjectIdColumn.Name]).FirstOrDefault();
                if (anchorValue != Guid.Empty)
                {
                    // The object is loaded only to show its identifier values in the message. When
                    // no entry is found for the anchor, no exception is raised.
                    SystemEntry systemEntry = GetObject(anchorValue, dbConnection);
                    if (systemEntry != null)
                    {
                        // Each identifier attribute appears on its own line, formatted by
                        // ConvertToString below.
                        throw new ApplicationException(string.Format("UniqueId values of two or more objects are identical. Connection name: {0}. UniqueId value:\r\n{1}\r\nMake sure that the UniqueId value is unique for each object.",
                            connection.Name, ConvertToString(systemEntry.ObjectId)));
                    }
                }
            }
        }

        /// <summary>
        /// The source must share this storage's connection id and object type (compared without
        /// case) and must be this concrete class. Otherwise an InvalidOperationException with no
        /// message is thrown before any data is copied.
        /// </summary>
        public void CopyFromStorage(IImportExecutionStorage sourceStorage)
        {
            if (sourceStorage.ConnectionId != ConnectionId || !string.Equals(sourceStorage.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException();
            }

            ImportExecutionStorage sourceStorageImpl = sourceStorage as ImportExecutionStorage;
            if (sourceStorageImpl == null)
            {
                throw new InvalidOperationException();
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // The source runs the SQL copy on this storage's connection and returns its own
                // context. Because the connection ids were just checked to be equal, that context
                // holds the cookie stored for this connection as well.
                ImportContext impContext = sourceStorageImpl.CopyToStorage(this, dbConnection);
                SaveImportCookie(impContext.ImportCookie, dbConnection);
            }
        }

        /// <summary>
        /// Uses the same connection-id, object-type and concrete-type checks as CopyFromStorage.
        /// The sub-space may return a null context; in that case no cookie is saved and null is
        /// returned to the caller.
        /// </summary>
        public ImportContext CopyDataFromConnectorSubSpace(IConnectorSubSpace sourceSubSpace)
        {
            if (sourceSubSpace.ConnectionId != ConnectionId || !string.Equals(sourceSubSpace.ObjectType, objectType, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException();
            }

            ConnectorSubSpace connectorSubSpace = sourceSubSpace as ConnectorSubSpace;
            if (connectorSubSpace == null)
            {
                throw new InvalidOperationException();
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                ImportContext impContext = connectorSubSpace.CopyDataToStorage(this, dbConnection);
                if (impContext != null)
                {
                    SaveImportCookie(impContext.ImportCookie, dbConnection);
                }
                return impContext;
            }
        }

        /// <summary>
        /// Opens a connection only for the upsert; the overload below does the work.
        /// </summary>
        public void SaveImportCookie(string importCookie)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                SaveImportCookie(importCookie, dbConnection);
            }
        }

        /// <summary>
        /// The six count methods and the twelve GetXxxObjects methods below differ only in the two
        /// flags passed on. importedOnly adds an is-not-null check on IsImportedInLastRun. filtered
        /// true or false checks that IsFiltered is not null or is null, and null skips that check.
        /// </summary>
        public int GetAllObjectsCount()
        {
            return GetObjectsCount(importedOnly: false, filtered: null);
        }

        public int GetAllNotFilteredObjectsCount()
        {
            return GetObjectsCount(importedOnly: false, filtered: false);
        }

        public int GetAllFilteredObjectsCount()
        {
            return GetObjectsCount(importedOnly: false, filtered: true);
        }

        public int GetImportedObjectsCount()
        {
            return GetObjectsCount(importedOnly: true, filtered: null);
        }

        public int GetImportedNotFilteredObjectsCount()
        {
            return GetObjectsCount(importedOnly: true, filtered: false);
        }

        public int GetImportedFilteredObjectsCount()
        {
            return GetObjectsCount(importedOnly: true, filtered: true);
        }

        public IEnumerable<SystemEntry> GetAllObjects()
        {
            return GetObjects(importedOnly: false, filtered: null);
        }

        public IEnumerable<SystemEntry> GetAllNotFilteredObjects()
        {
            return GetObjects(importedOnly: false, filtered: false);
        }

        public IEnumerable<SystemEntry> GetAllFilteredObjects()
        {
            return GetObjects(importedOnly: false, filtered: true);
        }

        public IEnumerable<SystemEntry> GetImportedObjects()
        {
            return GetObjects(importedOnly: true, filtered: null);
        }

        public IEnumerable<SystemEntry> GetImportedNotFilteredObjects()
        {
            return GetObjects(importedOnly: true, filtered: false);
        }

        public IEnumerable<SystemEntry> GetImportedFilteredObjects()
        {
            return GetObjects(importedOnly: true, filtered: true);
        }

        /// <summary>
        /// topNumber becomes the connection's SelectResultsLimit. The overloads without filters
        /// pass -1 together with an empty filter array.
        /// </summary>
        public IEnumerable<SystemEntry> GetAllObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(importedOnly: false, filtered: null, filters: filters, topNumber: topNumber);
        }

        public IEnumerable<SystemEntry> GetAllNotFilteredObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(importedOnly: false, filtered: false, filters: filters, topNumber: topNumber);
        }

        public IEnumerable<SystemEntry> GetAllFilteredObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(importedOnly: false, filtered: true, filters: filters, topNumber: topNumber);
        }

        public IEnumerable<SystemEntry> GetImportedObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(importedOnly: true, filtered: null, filters: filters, topNumber: topNumber);
        }

        public IEnumerable<SystemEntry> GetImportedNotFilteredObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(importedOnly: true, filtered: false, filters: filters, topNumber: topNumber);
        }

        public IEnumerable<SystemEntry> GetImportedFilteredObjects(PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(importedOnly: true, filtered: true, filters: filters, topNumber: topNumber);
        }

        /// <summary>
        /// Counts rows matching both the root anchor and the attribute name. It does not consult
        /// the loaded-attributes list, so an attribute never loaded simply counts zero.
        /// </summary>
        public int GetReferencesCount(QcObjectIdentifier rootEntryId, string refAttrName)
        {
            EqualColumnFilter rootEntryIdFilter = new EqualColumnFilter(ImportedReferencesTable.RootObjectIdColumn, rootEntryId.AsAnchor());
            EqualColumnFilter refAttrNameFilter = new EqualColumnFilter(ImportedReferencesTable.ReferenceAttributeNameColumn, refAttrName);
            EqualColumnFilter[] allFilters = { rootEntryIdFilter, refAttrNameFilter };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(referencesTable.TableName, allFilters);
            }
        }

        public IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string refAttrName)
        {
            return GetReferences(rootEntryId, refAttrName, EmptyArray<PropertyFilter>.Instance, -1);
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts. The connection is opened on the
        /// first MoveNext and disposed when enumeration completes or the enumerator is disposed, so
        /// callers must finish or dispose the sequence.
        /// </summary>
        public IEnumerable<SystemEntry> GetReferences(QcObjectIdentifier rootEntryId, string refAttrName, PropertyFilter[] filters, int topNumber)
        {
            // The capacity is sized for the two fixed filters plus one per property filter.
            // allSelectFilters is the same list, not a copy.
            List<ColumnFilter> initialFilters = new List<ColumnFilter>(2 + filters.Length);
            initialFilters.Add(new EqualColumnFilter(ImportedReferencesTable.RootObjectIdColumn, rootEntryId.AsAnchor()));
            initialFilters.Add(new EqualColumnFilter(ImportedReferencesTable.ReferenceAttributeNameColumn, refAttrName));
            List<ColumnFilter> allSelectFilters = initialFilters;
            // Property filters are turned into conditions on the serialized SystemEntry column of
            // the references table.
            allSelectFilters.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, ImportedReferencesTable.SystemEntryColumn));
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = topNumber;
                IEnumerable<IDataRecord> rawSelectResults = dbConnection.Select(referencesTable.TableName, ImportedReferencesTable.SystemEntryColumn, allSelectFilters.ToArray());
                foreach (IDataRecord refRecord in rawSelectResults)
                {
                    // Each row's XML is deserialized on demand, so a malformed entry throws at
                    // that point of the enumeration, not at the call.
                    yield return XmlTools.CreateFromXmlString<SystemEntry>((string)refRecord[ImportedReferencesTable.SystemEntryColumn.Name]);
                }
            }
        }

        public SystemEntry GetObject(QcObjectIdentifier objectId)
        {
            return GetObject(objectId.AsAnchor());
        }

        /// <summary>
        /// Returns null when no row has this anchor or its entry column is empty.
        /// </summary>
        public SystemEntry GetObject(Guid objectAnchor)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return GetObject(objectAnchor, dbConnection);
            }
        }

        public QcAttributeNameCollection GetLoadedReferenceAttributes(QcObjectIdentifier objectId)
        {
            return GetLoadedReferenceAttributes(objectId.AsAnchor());
        }

        /// <summary>
        /// Unlike the private overload, this one never returns null; an object that has no row, or
        /// has no loaded attributes, yields an empty collection.
        /// </summary>
        public QcAttributeNameCollection GetLoadedReferenceAttributes(Guid objectAnchor)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                QcAttributeNameCollection loadedReferenceAttribures = GetLoadedReferenceAttributes(dbConnection, objectAnchor);
                if (loadedReferenceAttribures == null)
                {
                    loadedReferenceAttribures = new QcAttributeNameCollection();
                }
                return loadedReferenceAttribures;
            }
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// Exposed so CopyToStorage on another instance can read the target's table names and
        /// columns.
        /// </summary>
        internal ImportDataTable ImportTable
        {
            get
            {
                return importDataTable;
            }
        }

        internal ImportedReferencesTable ReferencesTable
        {
            get
            {
                return referencesTable;
            }
        }

        internal ImportContext CopyToStorage(ImportExecutionStorage targetStorage, IQcDbConnection dbConnection)
        {
            QueryBuilder queryBuilder = new QueryBuilder(
              @"insert into [$targetTable] ($columnsList) select $columnsList from [$sourceTable]
                  insert into [$targetReferencesTable] ($referencesColumnsList) select $referencesColumnsList from [$sourceReferencesTable]
                ");
            queryBuilder.AddParameter("$sourceTable", importDataTable.TableName);
            queryBuilder.AddParameter("$targetTable", targetStorage.ImportTable.TableName);
            queryBuilder.AddParameter("$columnsList", targetStorage.ImportTable.Columns.ExceptAutoGenerated().GetConcatenatedColumnsString());
            queryBuilder.AddParameter("$sourceReferencesTable", referencesTable.TableName);
            queryBuilder.AddParameter("$targetReferencesTable", targetStorage.ReferencesTable.TableName);
            queryBuilder.AddParameter("$referencesColumnsList", targetStorage.ReferencesTable.Columns.ExceptAutoGenerated().GetConcatenatedColumnsString());
            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());

            // The context is built for this (source) storage, using its connection id to find the
            // cookie.
            return GetImportContext(dbConnection);
        }

        /// <summary>
        /// Only objects whose IsFiltered column is null are copied to the connector space.
        /// Reference rows are copied without any condition. The object type, which the import
        /// tables lack, is injected as a constant string column into both inserts.
        /// </summary>
        internal ImportContext SaveDataToConnectorSpace(ConnectorSpaceImpl connectorSpace, IQcDbConnection dbConnection)
        {
            // Single quotes are doubled so the type can sit inside a SQL string literal; for
            // example a'b becomes 'a''b'.
            string objectTypeLiteral = string.Format("'{0}'", objectType == null ? null : objectType.Replace("'", "''"));
            QueryBuilder queryBuilder = new QueryBuilder(
              @"insert into [$targetTable] ($targetColumnsList) select $sourceColumnsList from [$sourceTable] where $isFilteredColumn is null
                  insert into [$targetReferencesTable] ($targetReferencesColumnsList) select $sourceReferencesColumnsList from [$sourceReferencesTable]
                ");
            queryBuilder.AddParameter("$sourceTable", importDataTable.TableName);
            queryBuilder.AddParameter("$targetTable", connectorSpace.MainTable.TableName);
            queryBuilder.AddParameter("$isFilteredColumn", ImportDataTable.IsFilteredColumn.Name);
            // The columns are matched by position with the target list below: anchor to anchor,
            // the literal to ObjectType, entry XML to entry XML, and loaded attributes to loaded
            // attributes.
            queryBuilder.AddParameter("$sourceColumnsList", string.Format("{0},{1},{2},{3}", ImportDataTable.ObjectIdColumn.Name, objectTypeLiteral, ImportDataTable.SystemEntryColumn.Name, ImportDataTable.LoadedRefAttrsColumn.Name));
            queryBuilder.AddParameter("$targetColumnsList", string.Format("{0},{1},{2},{3}", ConnectorSpaceTable.ObjectIdColumn.Name, ConnectorSpaceTable.ObjectTypeColumn.Name, ConnectorSpaceTable.SystemEntryColumn.Name, ConnectorSpaceTable.LoadedRefAttrsColumn.Name));
            queryBuilder.AddParameter("$sourceReferencesTable", referencesTable.TableName);
            queryBuilder.AddParameter("$targetReferencesTable", connectorSpace.ReferencesTable.TableName);
            // The literal fills the target's RootObjectTypeColumn, the second position, while each
            // referenced object keeps its own stored type.
            queryBuilder.AddParameter("$sourceReferencesColumnsList", string.Format("{0},{1},{2},{3},{4},{5}", ImportedReferencesTable.RootObjectIdColumn.Name, objectTypeLiteral, ImportedReferencesTable.ReferenceAttributeNameColumn.Name, ImportedReferencesTable.ObjectIdColumn.Name, ImportedReferencesTable.ObjectTypeColumn.Name, ImportedReferencesTable.SystemEntryColumn.Name));
            queryBuilder.AddParameter("$targetReferencesColumnsList", string.Format("{0},{1},{2},{3},{4},{5}", ConnectorSpaceReferencesTable.RootObjectIdColumn.Name, ConnectorSpaceReferencesTable.RootObjectTypeColumn.Name, ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn.Name, ConnectorSpaceReferencesTable.ObjectIdColumn.Name, ConnectorSpaceReferencesTable.ObjectTypeColumn.Name, ConnectorSpaceReferencesTable.SystemEntryColumn.Name));
            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());

            // Reads the cookie after the copy, using the same connection that did the inserts.
            return GetImportContext(dbConnection);
        }

        internal int GetObjectsCount(ColumnFilter filter)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(importDataTable.TableName, filter);
            }
        }

        internal int GetObjectsCount(ColumnFilter[] filter)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(importDataTable.TableName, filter);
            }
        }

        internal IEnumerable<SystemEntry> GetObjects(ColumnFilter filter, PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(new ColumnFilter[] { filter }, filters, topNumber);
        }

        /// <summary>
        /// Another iterator, so the connection opens only on enumeration and closes when it ends.
        /// The given column filters come first, and property filters are added only when there are
        /// any, as conditions on the entry XML column.
        /// </summary>
        internal IEnumerable<SystemEntry> GetObjects(ColumnFilter[] filter, PropertyFilter[] propertyFilters, int topNumber)
        {
            List<ColumnFilter> initialFilters = new List<ColumnFilter>(filter.Length + propertyFilters.Length);
            initialFilters.AddRange(filter);
            if (propertyFilters.Length > 0)
            {
                initialFilters.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, ImportDataTable.SystemEntryColumn));
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // The limit is set on this call's own connection, so concurrent queries do not
                // share it.
                dbConnection.SelectResultsLimit = topNumber;
                IEnumerable<IDataRecord> rawSelectResults = dbConnection.Select(importDataTable.TableName, ImportDataTable.SystemEntryColumn, initialFilters.ToArray());
                foreach (IDataRecord refRecord in rawSelectResults)
                {
                    yield return XmlTools.CreateFromXmlString<SystemEntry>((string)refRecord[ImportDataTable.SystemEntryColumn.Name]);
                }
            }
        }

        /// <summary>
        /// Yields zero, one or two filters. For example, importedOnly true with filtered false
        /// yields IsImportedInLastRun is not null and IsFiltered is null. importedOnly false with
        /// filtered null yields none, so every row matches.
        /// </summary>
        private static IEnumerable<ColumnFilter> GetObjectsFilter(bool importedOnly, bool? filtered)
        {
            if (importedOnly)
            {
                yield return new IsNotNullColumnFilter(ImportDataTable.IsImportedInLastRunColumn);
            }

            if (filtered == true)
            {
                yield return new IsNotNullColumnFilter(ImportDataTable.IsFilteredColumn);
            }
            else if (filtered == false)
            {
                yield return new IsNullColumnFilter(ImportDataTable.IsFilteredColumn);
            }
        }

        private int GetObjectsCount(bool importedOnly, bool? filtered)
        {
            // The iterator is materialized here because the count overload takes an array.
            return this.GetObjectsCount(GetObjectsFilter(importedOnly, filtered).ToArray());
        }

        private IEnumerable<SystemEntry> GetObjects(bool importedOnly, bool? filtered)
        {
            return GetObjects(importedOnly, filtered, EmptyArray<PropertyFilter>.Instance, -1);
        }

        private IEnumerable<SystemEntry> GetObjects(bool importedOnly, bool? filtered, PropertyFilter[] filters, int topNumber)
        {
            return GetObjects(GetObjectsFilter(importedOnly, filtered).ToArray(), filters, topNumber);
        }

        /// <summary>
        /// Reuses the caller's connection so that CheckAnchorUniquiness can look up the duplicate
        /// within its own open connection. Returns null for a missing row or empty XML.
        /// </summary>
        internal SystemEntry GetObject(Guid objectAnchor, IQcDbConnection dbConnection)
        {
            EqualColumnFilter objectAnchorFilter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, objectAnchor);
            string systemEntryXml = dbConnection.SelectScalar<string>(importDataTable.TableName, ImportDataTable.SystemEntryColumn, objectAnchorFilter);
            if (!string.IsNullOrEmpty(systemEntryXml))
            {
                SystemEntry objectSystemEntry = XmlTools.CreateFromXmlString<SystemEntry>(systemEntryXml);
                return objectSystemEntry;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the row is missing or the column is empty. Callers convert this null
        /// to an empty collection themselves.
        /// </summary>
        private QcAttributeNameCollection GetLoadedReferenceAttributes(IQcDbConnection dbConnection, Guid objectAnchor)
        {
            EqualColumnFilter objectAnchorFilter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, objectAnchor);
            string loadedAttrsXml = dbConnection.SelectScalar<string>(importDataTable.TableName, ImportDataTable.LoadedRefAttrsColumn, objectAnchorFilter);
            if (!string.IsNullOrEmpty(loadedAttrsXml))
            {
                // The XML is read into a fresh collection through the collection serializer.
                QcAttributeNameCollection loadedAttributes = XmlTools.ReadInOuterScope(loadedAttrsXml, new QcAttributeNameCollection(), ((XmlReader r, QcAttributeNameCollection col) => QcAttributeNameCollectionSerializer.ReadXml(col, r)));
                return loadedAttributes;
            }
            return null;
        }

        private void SaveLoadedReferenceAttributes(IQcDbConnection dbConnection, Guid objectAnchor, QcAttributeNameCollection attributes)
        {
            // The collection is serialized in full, so the stored value always reflects the whole
            // list rather than a single appended name.
            ColumnWithValue newValue = new ColumnWithValue(ImportDataTable.LoadedRefAttrsColumn, XmlTools.GetXmlRepresentation(attributes, ((XmlWriter wr, QcAttributeNameCollection attrs) => QcAttributeNameCollectionSerializer.WriteXml(attrs, wr))));
            EqualColumnFilter filter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, objectAnchor);
            // Only the row with this anchor is updated; other objects keep their own lists.
            dbConnection.UpdateTable(importDataTable.TableName, newValue, filter);
        }

        /// <summary>
        /// An update-or-insert keyed on ConnectionId, so each connection has one cookie row and a
        /// later save replaces an earlier one.
        /// </summary>
        public void SaveImportCookie(string importCookie, IQcDbConnection dbConnection)
        {
            TableRecord importCookiesRecord = new TableRecord(importCookiesTable.Columns);
            importCookiesRecord.SetColumnValue(ImportCookiesTable.ConnectionIdColumn, ConnectionId);
            importCookiesRecord.SetColumnValue(ImportCookiesTable.ImportCookieColumn, importCookie);
            dbConnection.UpdateOrInsertTableRecord(importCookiesTable.TableName, importCookiesRecord, ImportCookiesTable.ConnectionIdColumn);
        }

        /// <summary>
        /// The cookie is null when no row exists yet for this connection. The object-type filter is
        /// set only when the connection defines one for this type; otherwise that property keeps
        /// its default.
        /// </summary>
        private ImportContext GetImportContext(IQcDbConnection dbConnection)
        {
            EqualColumnFilter filter = new EqualColumnFilter(ImportCookiesTable.ConnectionIdColumn, ConnectionId);
            string importCookie = dbConnection.SelectScalar<string>(importCookiesTable.TableName, ImportCookiesTable.ImportCookieColumn, filter);
            ImportContext context = new ImportContext();
            context.ImportCookie = importCookie;
            context.Scope = connection.Scope;
            context.ImportedAttributes = attributesForImport;
            if (connection.Filters.ContainsKey(objectType))
            {
                context.ObjectTypeFilter = connection.Filters[objectType];
            }
            return context;
        }

        /// <summary>
        /// Produces one line per identifier attribute, joined by CR LF, for use in the
        /// duplicate-anchor message.
        /// </summary>
        private static string ConvertToString(QcObjectIdentifier id)
        {
            return string.Join("\r\n", id.Select<QcAttribute, string>((QcAttribute attr) => ConvertToString(attr)).ToArray<string>());
        }

        /// <summary>
        /// A multi-valued attribute's values are joined with semicolons, giving a line such as
        /// "Name: v1;v2".
        /// </summary>
        private static string ConvertToString(QcAttribute attr)
        {
            string attrValue = string.Join(";", Enumerable.Cast<object>(attr).Select(v => ConverValueToString(v)).ToArray());
            return string.Format("{0}: {1}", attr.Name, attrValue);
        }

        /// <summary>
        /// Null values come back as null, which string.Join renders as empty text.
        /// </summary>
        private static string ConverValueToString(object value)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is Byte[])
            {
                byte[] valAsByteArray = (Byte[])value;
                // A 16-byte array is shown as a Guid in "D" format, with hyphen-separated hex
                // groups. Any other length goes through BitConverter, so bytes 0x01, 0xAB become
                // "01-AB".
                if (valAsByteArray.Length == 16)
                {
                    return new Guid(valAsByteArray).ToString("D");
                }
                else
                {
                    return BitConverter.ToString(valAsByteArray);
                }
            }
            else
            {
                // Every other value uses its own ToString.
                return value.ToString();
            }
        }

        #endregion
    }
}
