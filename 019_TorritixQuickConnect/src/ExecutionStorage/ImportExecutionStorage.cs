/*
 * Stages and queries the imported objects of one connection and one object type in database
 * tables. The tables are a main import-data table, a references table, a per-object list of loaded
 * reference attributes, a duplicates table and a per-connection import cookie table. Objects are
 * keyed by an anchor Guid built from the connection's UniqueId attributes and stored as
 * SystemEntry XML, with nullable marker columns recording whether a row was filtered or imported
 * in the last run. Writes use bulk inserts, upserts and set-based INSERT…SELECT statements that
 * copy whole tables into another storage or a connector space. Reads turn filter choices into
 * column filters and deserialize XML rows lazily. Most public members that touch the database open
 * their own connection from the provider, while overloads taking an IQcDbConnection reuse the
 * caller's so that several steps can share one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.BulkInsert;
using Torritix.QuickConnect.QcProjects.ExecutionStorage.Tables;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using NLog;

namespace Torritix.QuickConnect.ExecutionStorage {
	/// <summary>
	/// Table names come from the table instances held in the fields, while column names come from
	/// static descriptors on each table type, such as ImportDataTable.ObjectIdColumn; queries
	/// combine both.
	/// </summary>
	internal class ImportExecutionStorage : IImportExecutionStorage {
		#region Private fields
		/// <summary>
		/// Supplies the Id, UniqueIdAttributes, Scope, DupAnchorStrategy, Filters and Name read
		/// throughout the class.
		/// </summary>
		private readonly Connection connection;
		private readonly string objectType;
		/// <summary>
		/// Only passed on, as ImportedAttributes, in each context that GetImportContext builds.
		/// </summary>
		private readonly QcAttributeNameCollection attributesForImport;
		private readonly ImportDataTable importDataTable;
		private readonly ImportedDuplicatesTable duplicatesTable;
		private readonly ImportedReferencesTable referencesTable;
		/// <summary>
		/// Holds one row per object anchor with an XML list of the reference attributes whose
		/// references are already stored; ImportReferences reads and upserts it.
		/// </summary>
		private readonly LoadedReferencesTable loadedReferencesTable;
		/// <summary>
		/// Keyed by connection id, so SaveImportCookie overwrites rather than adds rows.
		/// </summary>
		private readonly ImportCookiesTable importCookiesTable;
		private readonly IQcDbConnectionProvider connectionProvider;
		/// <summary>
		/// Used only when creating the duplicate-anchor importer.
		/// </summary>
		private readonly bool supportsCascadeImport;
		private static readonly Logger log = LogManager.GetCurrentClassLogger();
		#endregion
		#region Ctor
		public ImportExecutionStorage(Connection connection, string objectType,
			QcAttributeNameCollection attributesForImport,
			ImportDataTable importDataTable,
			ImportedReferencesTable referencesTable,
			LoadedReferencesTable loadedReferencesTable,
			ImportCookiesTable importCookiesTable,
			ImportedDuplicatesTable duplicatesTable,
			IQcDbConnectionProvider connectionProvider,
			bool supportsCascadeImport) {

			this.connection = connection;
			this.objectType = objectType;
			this.attributesForImport = attributesForImport;
			this.importDataTable = importDataTable;
			this.duplicatesTable = duplicatesTable;
			this.referencesTable = referencesTable;
			this.loadedReferencesTable = loadedReferencesTable;
			this.importCookiesTable = importCookiesTable;
			this.connectionProvider = connectionProvider;
			this.supportsCascadeImport = supportsCascadeImport;
		}
		#endregion
		#region IImportExecutionStorage Members
		public Guid ConnectionId {
			get { return connection.Id; }
		}
		public QcAttributeNameCollection UniqueIdAttributes {
			get { return connection.UniqueIdAttributes; }
		}
		public string ObjectType {
			get { return objectType; }
		}
		/// <summary>
		/// Each read opens a new connection and builds a fresh context, so the cookie reflects
		/// whatever was saved most recently.
		/// </summary>
		public ImportedDataContext ContextForImport {
			get {
				using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
					return GetImportContext(dbConnection);
				}
			}
		}
		public IImporter CreateFullModeImporter() {
			return new FullModeImporter(this, connectionProvider);
		}
		public IImporter CreateDeltaModeImporter() {
			return new DeltaModeImporter(this, connectionProvider);
		}
		public IImporter CreateConsiderDuplicateAnchorImporter() {
			// Unlike the full and delta importers, this one also gets the connection's
			// duplicate-anchor strategy and the cascade flag.
			return new Torritix.QuickConnect.QcProjects.ExecutionStorage.ImportExecutionStorage.ConsiderDuplicateAnchorImporter(this, connectionProvider, connection.DupAnchorStrategy, supportsCascadeImport);
		}
		public void ImportReferences(SystemEntry rootEntry, string refAttrName, IEnumerable<SystemEntry> references) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// The anchor is derived from the connection's UniqueId attributes, so the same
				// root entry maps to the same row key in every call.
				var rootEntryAnchor = GetObjectAnchor(rootEntry);
				var loadedRefAttrs = GetLoadedReferenceAttributes(dbConnection, rootEntryAnchor) ??
									 new QcAttributeNameCollection();
				// A reference attribute can be loaded only once per root object; a second call for
				// the same name throws before any row is written.
				if (loadedRefAttrs.Contains(refAttrName)) {
					throw new InvalidOperationException(string.Format("References for '{0} attribute is already loaded.", refAttrName));
				}
				// The converter binds every referenced entry to this root entry and attribute
				// name, so later reads can filter by both.
				using (IBulkInsert<SystemEntry> bulkInserter = dbConnection.CreateBulkInserter<SystemEntry>(referencesTable, ImportedDataConverter.GetReferencesConverter(referencesTable, rootEntry, refAttrName, connection.UniqueIdAttributes))) {
					bulkInserter.BatchSize = 1000;
					bulkInserter.BulkInsertTimeout = 6000;
					bulkInserter.WriteToServer(new InternalAsyncIterator<SystemEntry>(references));
				}
				// The attribute is recorded only after the bulk insert has finished; if the insert
				// throws, the name is not added to the loaded list.
				loadedRefAttrs.Add(refAttrName);
				SaveLoadedReferenceAttributes(dbConnection, rootEntryAnchor, loadedRefAttrs);
			}
		}
		public void CheckAnchorUniquiness() {
			// Groups only rows whose filtered marker is null by anchor and returns one anchor that
			// occurs more than once; filtered rows never count as duplicates.
			string sqlText = string.Format("select top 1 [{1}] from [{0}] where [{2}] is null group by [{1}] having COUNT([{1}]) > 1",
				importDataTable.TableName, ImportDataTable.ObjectIdColumn.Name, ImportDataTable.IsFilteredColumn.Name);
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				var anchors = from record in dbConnection.GetQueryResult(sqlText)
										 select (Guid) record[ImportDataTable.ObjectIdColumn.Name];
				// With no duplicate row the sequence is empty and FirstOrDefault yields
				// Guid.Empty, which is read as "all anchors unique".
				var objectId = anchors.FirstOrDefault();
				if (objectId != Guid.Empty) {
					// The duplicate is reloaded on the same connection; if its stored XML is
					// empty, GetObject returns null and no exception is raised.
					var object2 = this.GetObject(objectId, dbConnection);
					if (object2 != null) {
						throw new ApplicationException(string.Format(
							"UniqueId values of two or more objects are identical. Connection name: {0}. UniqueId value:\r\n{1}\r\nMake sure that the UniqueId value is unique for each object.",
							this.connection.Name,
							this.ConvertToStringObjectId(object2)));
					}
				}
			}
		}
		public int GetDuplicateAnchorCount() {
			// Counts distinct anchors, not rows: duplicate rows with anchors A, A and B give 2.
			string sqlText = string.Format("select Count(Distinct {0}) as AnchorCount from [{1}]", ImportedDuplicatesTable.ObjectIdColumn.Name, ImportedDuplicatesTable.TableName);
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				var anchors = from record in dbConnection.GetQueryResult(sqlText)
										 select (int)record["AnchorCount"];
				// With no result row, FirstOrDefault returns 0.
				return anchors.FirstOrDefault();
			}
		}
		public void CopyFromStorage(IImportExecutionStorage sourceStorage, bool copyReferences) {
			// Copying is only allowed between storages of the same connection and object type,
			// compared without regard to case.
			if (sourceStorage.ConnectionId != ConnectionId || !string.Equals(sourceStorage.ObjectType, objectType, StringComparison.OrdinalIgnoreCase)) {
				throw new InvalidOperationException();
			}
			// The copy runs as SQL between this class's tables, so the source has to be this
			// concrete class.
			var internalStorage = sourceStorage as ImportExecutionStorage;
			if (internalStorage == null) {
				throw new InvalidOperationException();
			}
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// The source fills this storage's tables and returns a context holding the
				// source's cookie; saving it here carries the cookie over into this storage's
				// cookie table.
				var importContext = internalStorage.CopyToStorage(this, copyReferences, dbConnection);
				SaveImportCookie(importContext.ImportCookie, dbConnection);
			}
		}
		public ImportedDataContext CopyDataFromConnectorSubSpace(IConnectorSubSpace sourceSubSpace, bool copyReferences, bool setIsImportedLastRun) {
			if (sourceSubSpace.ConnectionId != ConnectionId || !string.Equals(sourceSubSpace.ObjectType, objectType, StringComparison.OrdinalIgnoreCase)) {
				throw new InvalidOperationException();
			}
			ConnectorSubSpace internalSubSpace = sourceSubSpace as ConnectorSubSpace;
			if (internalSubSpace == null) {
				throw new InvalidOperationException();
			}
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// The subspace may return null, in which case no cookie is saved and null is
				// passed on to the caller.
				var importContext = internalSubSpace.CopyDataToStorage(this, copyReferences, setIsImportedLastRun, dbConnection);
				if (importContext != null) {
					SaveImportCookie(importContext.ImportCookie, dbConnection);
				}
				return importContext;
			}
		}
		public void SaveImportCookie(string importCookie) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				SaveImportCookie(importCookie, dbConnection);
			}
		}
		/// <summary>
		/// This family maps onto GetObjectsCount(importedOnly, filtered): the first argument
		/// restricts to rows imported in the last run, and the second means any row when null,
		/// filtered rows when true and unfiltered rows when false.
		/// </summary>
		public int GetAllObjectsCount() {
			return GetObjectsCount(false, null);
		}
		public int GetAllNotFilteredObjectsCount() {
			return GetObjectsCount(false, false);
		}
		public int GetAllFilteredObjectsCount() {
			return GetObjectsCount(false, true);
		}
		public int GetImportedObjectsCount() {
			return GetObjectsCount(true, null);
		}
		public int GetImportedNotFilteredObjectsCount() {
			return GetObjectsCount(true, false);
		}
		public int GetImportedFilteredObjectsCount() {
			return GetObjectsCount(true, true);
		}
		/// <summary>
		/// The retrieval counterparts use the same flag mapping, with no property filters and a
		/// topNumber of -1.
		/// </summary>
		public IEnumerable<SystemEntry> GetAllObjects() {
			return GetObjects(false, null);
		}
		public IEnumerable<SystemEntry> GetAllNotFilteredObjects() {
			return GetObjects(false, false);
		}
		public IEnumerable<SystemEntry> GetAllFilteredObjects() {
			return GetObjects(false, true);
		}
		public IEnumerable<SystemEntry> GetImportedObjects() {
			return GetObjects(true, null);
		}
		public IEnumerable<SystemEntry> GetImportedNotFilteredObjects() {
			return GetObjects(true, false);
		}
		public IEnumerable<SystemEntry> GetImportedFilteredObjects() {
			return GetObjects(true, true);
		}
		public IEnumerable<SystemEntry> GetImportInfoObjects(PropertyFilter[] filters, int topNumber) {
			// Anchors that appear in the duplicates table, each listed once.
			var anchors = GetDuplicatedObjectIds();
			if (anchors == null || anchors.Length == 0) {
				return new List<SystemEntry>();
			}
			var options = GetObjectsFilter(anchors);
			if (options == null) {
				return new List<SystemEntry>();
			}
			// The anchors become one OR filter over the main table: anchors A and B select rows
			// with ObjectId = A or ObjectId = B, further narrowed by the property filters.
			return GetObjects(new OrColumnFilter(options.ToArray()), filters, topNumber);
		}
		public IEnumerable<SystemEntry> GetDuplicateAnchorSourceObjects(Guid anchor, PropertyFilter[] filters, int topNumber) {
			return GetObjectsFromDuplicates(anchor, filters, topNumber);
		}
		public int GetDuplicateAnchorSourceObjectsCount(Guid anchor) {
			return GetObjectsFromDuplicatesCount(anchor);
		}
		public IEnumerable<SystemEntry> GetAllObjects(PropertyFilter[] filters, int topNumber) {
			return GetObjects(false, null, filters, topNumber);
		}
		public IEnumerable<SystemEntry> GetAllNotFilteredObjects(PropertyFilter[] filters, int topNumber) {
			return GetObjects(false, false, filters, topNumber);
		}
		public IEnumerable<SystemEntry> GetAllFilteredObjects(PropertyFilter[] filters, int topNumber) {
			return GetObjects(false, true, filters, topNumber);
		}
		public IEnumerable<SystemEntry> GetImportedObjects(PropertyFilter[] filters, int topNumber) {
			return GetObjects(true, null, filters, topNumber);
		}
		public IEnumerable<SystemEntry> GetImportedNotFilteredObjects(PropertyFilter[] filters, int topNumber) {
			return GetObjects(true, false, filters, topNumber);
		}
		public IEnumerable<SystemEntry> GetImportedFilteredObjects(PropertyFilter[] filters, int topNumber) {
			return GetObjects(true, true, filters, topNumber);
		}
		public int GetReferencesCount(Guid rootObjectAnchor, string refAttrName) {
			// Counts reference rows that belong to this root anchor and this reference attribute
			// name.
			var filters = new[] {
				new EqualColumnFilter(ImportedReferencesTable.RootObjectIdColumn, rootObjectAnchor),
				new EqualColumnFilter(ImportedReferencesTable.ReferenceAttributeNameColumn, refAttrName)
			};
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				return dbConnection.SelectCount(referencesTable.TableName, filters);
			}
		}
		public IEnumerable<SystemEntry> GetReferences(SystemEntry rootEntry, string refAttrName) {
			return GetReferences(rootEntry, refAttrName, EmptyArray<PropertyFilter>.Instance, -1);
		}
		public IEnumerable<SystemEntry> GetReferences(SystemEntry rootEntry, string refAttrName, PropertyFilter[] filters, int topNumber) {
			// The first two filters tie the rows to the root entry's anchor and the attribute
			// name; the capacity leaves room for the property filters that follow.
			var allFilters = new List<ColumnFilter>(2 + filters.Length) {
				new EqualColumnFilter(ImportedReferencesTable.RootObjectIdColumn, GetObjectAnchor(rootEntry)),
				new EqualColumnFilter(ImportedReferencesTable.ReferenceAttributeNameColumn, refAttrName)
			};
			// Property filters are matched against the serialized entry column of the references
			// table.
			allFilters.AddRange(
				ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, ImportedReferencesTable.SystemEntryColumn));
			// Because this is an iterator, the connection opens only when enumeration starts and
			// is disposed when it ends or the enumerator is disposed; each new enumeration queries
			// again.
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// The limit is set on the connection before Select, so it applies to this query
				// only.
				dbConnection.SelectResultsLimit = topNumber;
				foreach (IDataRecord record in dbConnection.Select(referencesTable.TableName, ImportedReferencesTable.SystemEntryColumn, allFilters.ToArray())) {
					yield return 
						XmlTools.CreateFromXmlString<SystemEntry>((string) record[ImportedReferencesTable.SystemEntryColumn.Name]);
				}
			}
		}
		public SystemEntry GetObject(Guid objectAnchor) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				return GetObject(objectAnchor, dbConnection);
			}
		}
		/// <summary>
		/// The same as GetObject(objectAnchor), but uses existing db connection
		/// </summary>
		internal SystemEntry GetObject(Guid objectAnchor, IQcDbConnection dbConnection) {
			// Matches the single row whose anchor equals the given Guid and reads only its entry
			// XML.
			var objectFilter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, objectAnchor);
			var entryContents = dbConnection.SelectScalar<string>(importDataTable.TableName, ImportDataTable.SystemEntryColumn, objectFilter);
			// A missing or empty value yields null instead of a deserialization attempt.
			if (!string.IsNullOrEmpty(entryContents)) {
				return XmlTools.CreateFromXmlString<SystemEntry>(entryContents);
			}
			return null;
		}
		public QcAttributeNameCollection GetLoadedReferenceAttributes(SystemEntry forEntry) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// The private overload returns null when nothing is stored; it is replaced here by
				// an empty collection.
				return GetLoadedReferenceAttributes(dbConnection, GetObjectAnchor(forEntry)) ??
					new QcAttributeNameCollection();
			}
		}
		public SystemEntry GetParent(SystemEntry forEntry) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// Reads the parent XML that SaveParent wrote for this entry's anchor; an empty
				// value returns null.
				var objectFilter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, GetObjectAnchor(forEntry));
				var entryContents = dbConnection.SelectScalar<string>(importDataTable.TableName, ImportDataTable.ParentColumn, objectFilter);
				if (!string.IsNullOrEmpty(entryContents)) {
					return XmlTools.CreateFromXmlString<SystemEntry>(entryContents);
				}
				return null;
			}
		}
		public void SaveParent(SystemEntry forEntry, SystemEntry parent) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				var objectFilter = new EqualColumnFilter(ImportDataTable.ObjectIdColumn, GetObjectAnchor(forEntry));
				// The parent is stored as XML in the parent column of the child's row.
				var parentValue = new ColumnWithValue(ImportDataTable.ParentColumn, XmlTools.GetXmlRepresentation(parent));
				// This is an update, so it acts only on a row that already exists for the child's
				// anchor.
				dbConnection.UpdateTable(importDataTable.TableName, parentValue, objectFilter);
			}
		}
		#endregion

		#region Internal methods
		/// <summary>
		/// Imported data table
		/// </summary>
		internal ImportDataTable ImportTable {
			get { return importDataTable; }
		}
		/// <summary>
		/// Referenced entries table
		/// </summary>
		internal ImportedReferencesTable ReferencesTable {
			get { return referencesTable; }
		}
		/// <summary>
		/// Loaded references table
		/// </summary>
		internal LoadedReferencesTable LoadedReferencesTable {
			get { return loadedReferencesTable; }
		}
		internal ImportedDuplicatesTable ImportedDuplicatesTable {
			get { return duplicatesTable; }
		}
		/// <summary>
		/// Copy tables to an import storage
		/// </summary>
		internal ImportedDataContext CopyToStorage(ImportExecutionStorage targetStorage, bool copyReferences, IQcDbConnection dbConnection) {
			// Copy without auto generated columns
			var importedDataTablesColumnList = string.Format("{0},{1},{2},{3}",
				ImportDataTable.ObjectIdColumn.Name,
				ImportDataTable.SystemEntryColumn.Name,
				ImportDataTable.IsFilteredColumn.Name,
				ImportDataTable.IsImportedInLastRunColumn.Name);
			var importedDataTablesCopyQuery = new QueryBuilder("insert into [$targetTable] ($columnsList) select $columnsList from [$sourceTable]");
			importedDataTablesCopyQuery.AddParameter("$sourceTable", importDataTable.TableName);
			importedDataTablesCopyQuery.AddParameter("$targetTable", targetStorage.ImportTable.TableName);
			importedDataTablesCopyQuery.AddParameter("$columnsList", importedDataTablesColumnList);

			// Two statements in one text: the loaded-reference-attribute rows are copied first,
			// then the reference rows.
			var importedReferencesTablesCopyQuery = new QueryBuilder(@"insert into [$targetLoadedReferencesTable] ($loadedReferencesColumnsList) select $loadedReferencesColumnsList from [$sourceLoadedReferencesTable]
                  insert into [$targetReferencesTable] ($referencesColumnsList) select $referencesColumnsList from [$sourceReferencesTable]
                ");
			importedReferencesTablesCopyQuery.AddParameter("$sourceLoadedReferencesTable", loadedReferencesTable.TableName);
			importedReferencesTablesCopyQuery.AddParameter("$targetLoadedReferencesTable", targetStorage.LoadedReferencesTable.TableName);
			importedReferencesTablesCopyQuery.AddParameter("$loadedReferencesColumnsList",
				targetStorage.LoadedReferencesTable.Columns.ExceptAutoGenerated().GetConcatenatedColumnsString());
			importedReferencesTablesCopyQuery.AddParameter("$sourceReferencesTable", referencesTable.TableName);
			importedReferencesTablesCopyQuery.AddParameter("$targetReferencesTable", targetStorage.ReferencesTable.TableName);
			importedReferencesTablesCopyQuery.AddParameter("$referencesColumnsList", targetStorage.ReferencesTable.Columns.ExceptAutoGenerated().GetConcatenatedColumnsString());

			var importDataQueryText = importedDataTablesCopyQuery.GetParametrizedQuery();
			var importReferecesQueryText = importedReferencesTablesCopyQuery.GetParametrizedQuery();
			// With copyReferences both texts are joined by a line break and executed as one batch;
			// without it only the main data is copied.
			var queryText = copyReferences ? importDataQueryText + "\r\n" + importReferecesQueryText : importDataQueryText;
			dbConnection.ExecuteNonQuery(queryText);
			// The returned context reads the cookie from this, the source, storage; the caller
			// stores it in the target.
			return GetImportContext(dbConnection);
		}
		/// <summary>
		/// Copying from import storage tables to connector space tables.
		/// </summary>
		internal ImportedDataContext SaveDataToConnectorSpace(ConnectorSpaceImpl connectorSpace, IQcDbConnection dbConnection) {
			// Copy without auto generated columns
			var copyQuery = new QueryBuilder(@"insert into [$targetTable] ($targetColumnsList) select $sourceColumnsList from (select * from [$sourceTable] where $isFilteredColumn is null) as t1
                        left outer join [$sourceLoadedReferencesTable] t2 on t1.$objectIdColumn = t2.$loadedRefAttrsObjectIdColumn
                  insert into [$targetReferencesTable] ($targetReferencesColumnsList) select $sourceReferencesColumnsList from [$sourceReferencesTable]  t1
                        inner join [$sourceTable] t2 on t1.$rootObjectIdColumn = t2.$objectIdColumn and t2.$isFilteredColumn is null
                ");
			// The first statement copies unfiltered rows and left-joins their loaded-attribute
			// list, so objects without loaded references get a null list; the second copies only
			// references whose root row is unfiltered.
			copyQuery.AddParameter("$sourceTable", importDataTable.TableName);
			copyQuery.AddParameter("$sourceLoadedReferencesTable", loadedReferencesTable.TableName);
			copyQuery.AddParameter("$targetTable", connectorSpace.MainTable.TableName);
			copyQuery.AddParameter("$objectIdColumn", ImportDataTable.ObjectIdColumn.Name);
			copyQuery.AddParameter("$loadedRefAttrsObjectIdColumn", LoadedReferencesTable.ObjectIdColumn.Name);
			copyQuery.AddParameter("$rootObjectIdColumn", ImportedReferencesTable.RootObjectIdColumn.Name);
			copyQuery.AddParameter("$isFilteredColumn", ImportDataTable.IsFilteredColumn.Name);
			// The object type is inserted as an escaped string literal, not as a column: for
			// objectType O'x the select contains 'O''x'.
			copyQuery.AddParameter("$sourceColumnsList", string.Format("t1.{0},{1},t1.{2},t2.{3}", ImportDataTable.ObjectIdColumn.Name, string.Format("'{0}'", EscapeSqlString(objectType)), ImportDataTable.SystemEntryColumn.Name, LoadedReferencesTable.LoadedRefAttrsColumn.Name));
			copyQuery.AddParameter("$targetColumnsList", string.Format("{0},{1},{2},{3}", ConnectorSpaceTable.ObjectIdColumn.Name, ConnectorSpaceTable.ObjectTypeColumn.Name, ConnectorSpaceTable.SystemEntryColumn.Name, ConnectorSpaceTable.LoadedRefAttrsColumn.Name));
			copyQuery.AddParameter("$sourceReferencesTable", referencesTable.TableName);
			copyQuery.AddParameter("$targetReferencesTable", connectorSpace.ReferencesTable.TableName);
			// The root object type in the connector-space references table is the same escaped
			// literal, while the referenced object's own type comes from the source row.
			copyQuery.AddParameter("$sourceReferencesColumnsList", string.Format("t1.{0},{1},t1.{2},t1.{3},t1.{4},t1.{5}", ImportedReferencesTable.RootObjectIdColumn.Name, string.Format("'{0}'", EscapeSqlString(objectType)), ImportedReferencesTable.ReferenceAttributeNameColumn.Name, ImportedReferencesTable.ObjectIdColumn.Name, ImportedReferencesTable.ObjectTypeColumn.Name, ImportedReferencesTable.SystemEntryColumn.Name));
			copyQuery.AddParameter("$targetReferencesColumnsList", string.Format("{0},{1},{2},{3},{4},{5}", ConnectorSpaceReferencesTable.RootObjectIdColumn.Name, ConnectorSpaceReferencesTable.RootObjectTypeColumn.Name, ConnectorSpaceReferencesTable.ReferenceAttributeNameColumn.Name, ConnectorSpaceReferencesTable.ObjectIdColumn.Name, ConnectorSpaceReferencesTable.ObjectTypeColumn.Name, ConnectorSpaceReferencesTable.SystemEntryColumn.Name));
			// Both inserts run as one batch on the caller's connection, and the context then
			// reflects this storage's saved cookie.
			dbConnection.ExecuteNonQuery(copyQuery.GetParametrizedQuery());
			return GetImportContext(dbConnection);
		}
		/// <summary>
		/// Counts rows of the main import table that match the filter, on a connection opened for
		/// this call.
		/// </summary>
		internal int GetObjectsCount(ColumnFilter filter) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				return dbConnection.SelectCount(importDataTable.TableName, filter);
			}
		}
		internal int GetObjectsCount(ColumnFilter[] filter) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				return dbConnection.SelectCount(importDataTable.TableName, filter);
			}
		}
		internal IEnumerable<SystemEntry> GetObjects(ColumnFilter filter, PropertyFilter[] filters, int topNumber) {
			return GetObjects(new[] { filter }, filters, topNumber);
		}
		internal IEnumerable<SystemEntry> GetObjects(ColumnFilter[] filter, PropertyFilter[] propertyFilters, int topNumber) {
			
			// Column filters come first, then the property filters, which are translated into
			// filters on the serialized entry column.
			var allFilter = new List<ColumnFilter>(filter.Length + propertyFilters.Length);
			allFilter.AddRange(filter);
			// With no property filters nothing is translated and only the column filters apply.
			if (propertyFilters.Length > 0) {
				allFilter.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters,
					ImportDataTable.SystemEntryColumn));
			}
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// Applies topNumber to this select; the parameterless wrappers pass -1.
				dbConnection.SelectResultsLimit = topNumber;
				foreach (var record in dbConnection.Select(importDataTable.TableName, ImportDataTable.SystemEntryColumn, allFilter.ToArray())) {
					yield return XmlTools.CreateFromXmlString<SystemEntry>((string) record[ImportDataTable.SystemEntryColumn.Name]);
				}
			}
		}

		internal int GetObjectsFromDuplicatesCount(Guid anchor) {
			// Counts duplicates-table rows that carry the given anchor.
			return GetObjectsFromDuplicatesCount(new ColumnFilter[] { new EqualColumnFilter(ImportedDuplicatesTable.ObjectIdColumn, anchor) });
		}

		internal int GetObjectsFromDuplicatesCount(ColumnFilter[] filter) {
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				// The filter array is copied before it is handed to SelectCount.
				return dbConnection.SelectCount(duplicatesTable.TableName, filter.ToArray());
			}
		}

		internal IEnumerable<SystemEntry> GetObjectsFromDuplicates(Guid anchor, PropertyFilter[] propertyFilters, int topNumber) {
			return GetObjectsFromDuplicates(new ColumnFilter[] { new EqualColumnFilter(ImportedDuplicatesTable.ObjectIdColumn, anchor) }, propertyFilters, topNumber);
		}

		internal IEnumerable<SystemEntry> GetObjectsFromDuplicates(ColumnFilter[] filter, PropertyFilter[] propertyFilters, int topNumber) {
			// Same filter assembly as GetObjects, but the select reads the duplicates table.
			var allFilter = new List<ColumnFilter>(filter.Length + propertyFilters.Length);
			allFilter.AddRange(filter);
			if (propertyFilters.Length > 0) {
				allFilter.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters,
					ImportDataTable.SystemEntryColumn));
			}
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection()) {
				dbConnection.SelectResultsLimit = topNumber;
				// Rows are deserialized one by one as the caller enumerates; the connection stays
				// open until enumeration ends.
				foreach (var record in dbConnection.Select(duplicatesTable.TableName, ImportedDuplicatesTable.SystemEntryColumn, allFilter.ToArray())) {
					yield return XmlTools.CreateFromXmlString<SystemEntry>((string)record[ImportedDuplicatesTable.SystemEntryColumn.Name]);
				}
			}
		}
		#endregion
		/// <summary>
		/// Builds up to two filters: importedOnly adds "last-run marker not null", filtered true
		/// adds "filtered marker not null" and false adds "filtered marker null". For example,
		/// (true, false) gives two filters, (false, null) gives none, and with none every row
		/// matches.
		/// </summary>
		private static IEnumerable<ColumnFilter> GetObjectsFilter(bool importedOnly, bool? filtered) {
			if (importedOnly) {
				yield return new IsNotNullColumnFilter(ImportDataTable.IsImportedInLastRunColumn);
			}
			// Both conditions together single out the value true; null adds no filter.
			if (filtered.GetValueOrDefault() && filtered.HasValue) {
				yield return new IsNotNullColumnFilter(ImportDataTable.IsFilteredColumn);
			}
			// Selects only the value false.
			if (!(filtered.GetValueOrDefault()) && filtered.HasValue) {
				yield return new IsNullColumnFilter(ImportDataTable.IsFilteredColumn);
			}
		}

		/// <summary>
		/// One equality filter per anchor; the caller combines them with OR.
		/// </summary>
		private static IEnumerable<ColumnFilter> GetObjectsFilter(IEnumerable<Guid> anchors) {
			return (from s in anchors
							select new EqualColumnFilter(ImportDataTable.ObjectIdColumn, s))
				.ToArray();
		}

		/// <summary>
		/// The lazily built filters are materialized into an array for SelectCount.
		/// </summary>
		private int GetObjectsCount(bool importedOnly, bool? filtered) {
			var filters = GetObjectsFilter(importedOnly, filtered);
			return GetObjectsCount(filters.ToArray());
		}
		private IEnumerable<SystemEntry> GetObjects(bool importedOnly, bool? filtered) {
			return GetObjects(importedOnly, filtered, EmptyArray<PropertyFilter>.Instance, -1);
		}
		/// <summary>
		/// Adds optional property filters and a row limit to the flag-based filters.
		/// </summary>
		private IEnumerable<SystemEntry> GetObjects(bool importedOnly, bool? filtered,
			PropertyFilter[] filters, int topNumber) {
			var columnFilter = GetObjectsFilter(importedOnly, filtered);
			return GetObjects(columnFilter.ToArray(), filters, topNumber);
		}
		private QcAttributeNameCollection GetLoadedReferenceAttributes(IQcDbConnection dbConnection, Guid objectAnchor) {

			// Reads the stored XML list of loaded reference attributes for one anchor.
			var objectFilter = new EqualColumnFilter(LoadedReferencesTable.ObjectIdColumn, objectAnchor);
			var entryContents = dbConnection.SelectScalar<string>(loadedReferencesTable.TableName, LoadedReferencesTable.LoadedRefAttrsColumn, objectFilter);
			if (!string.IsNullOrEmpty(entryContents)) {
				// Parses the XML into a new collection; a missing or empty value instead returns
				// null, which callers turn into an empty collection.
				var result = XmlTools.ReadInOuterScope(entryContents, new QcAttributeNameCollection(),
					(r, col) => SerializationHelper.ReadXml(col, r));
				return result;
			}
			return null;
		}
		/// <summary>
		/// Upserts keyed on the object anchor, so each anchor keeps one row and later saves replace
		/// the whole list.
		/// </summary>
		private void SaveLoadedReferenceAttributes(IQcDbConnection dbConnection, Guid objectAnchor, QcAttributeNameCollection attributes) {
			var targetRecord = new TableRecord(loadedReferencesTable.Columns);
			targetRecord.SetColumnValue(LoadedReferencesTable.ObjectIdColumn, objectAnchor);
			targetRecord.SetColumnValue(LoadedReferencesTable.LoadedRefAttrsColumn,
				XmlTools.GetXmlRepresentation(attributes, (wr, attrs) => SerializationHelper.WriteXml(attrs, wr)));
			dbConnection.UpdateOrInsertTableRecord(loadedReferencesTable.TableName, targetRecord, LoadedReferencesTable.ObjectIdColumn);
		}
		/// <summary>
		/// Upserts one cookie row keyed by this storage's connection id, using the caller's
		/// connection.
		/// </summary>
		public void SaveImportCookie(string importCookie, IQcDbConnection dbConnection) {
			var cookieRecord = new TableRecord(importCookiesTable.Columns);
			cookieRecord.SetColumnValue(ImportCookiesTable.ConnectionIdColumn, ConnectionId);
			cookieRecord.SetColumnValue(ImportCookiesTable.ImportCookieColumn, importCookie);
			dbConnection.UpdateOrInsertTableRecord(importCookiesTable.TableName, cookieRecord, ImportCookiesTable.ConnectionIdColumn);
		}
		/// <summary>
		/// Combines the saved cookie from the database with settings read from the connection
		/// object.
		/// </summary>
		private ImportedDataContext GetImportContext(IQcDbConnection dbConnection) {
			var objectFilter = new EqualColumnFilter(ImportCookiesTable.ConnectionIdColumn, ConnectionId);
			var importCookie = dbConnection.SelectScalar<string>(importCookiesTable.TableName, ImportCookiesTable.ImportCookieColumn, objectFilter);
			var result = new ImportedDataContext();
			result.ImportCookie = importCookie;
			result.Scope = connection.Scope;
			result.ImportedAttributes = attributesForImport;
			result.DupAnchorStrategy = connection.DupAnchorStrategy;
			// An object-type filter is set only when the connection defines one for this object
			// type; otherwise the property keeps its default.
			if (connection.Filters.ContainsKey(objectType)) {
				result.ObjectTypeFilter = connection.Filters[objectType];
			}
			return result;
		}

		/// <summary>
		/// Builds the anchor from the entry's UniqueId attributes, which is how rows in all tables
		/// here are keyed.
		/// </summary>
		private Guid GetObjectAnchor(SystemEntry entry) {
			return AnchorBuilder.CreateAnchor(entry, connection.UniqueIdAttributes);
		}

		/// <summary>
		/// Builds the text for the duplicate error: one line per UniqueId attribute present on the
		/// entry, with absent attributes skipped.
		/// </summary>
		private string ConvertToStringObjectId(SystemEntry entry) {
			var attrs = new QcAttributeCollection();
			foreach (var attrName in connection.UniqueIdAttributes) {
				var attr = entry.Attributes[attrName];
				if (attr != null) {
					attrs.Add(attr);
				}
			}
			// Lines are joined with CRLF, for example "id: 1" and "dc: a;b" become "id: 1\r\ndc:
			// a;b".
			var str = string.Join("\r\n", (from qcAttribute in attrs select ConvertToString(qcAttribute)).ToArray<string>());
			return str;
		}

		private static string ConvertToString(QcAttribute attr) {
			// Multiple values are joined with ";" after the attribute name and a colon.
			var valueStr = string.Join(";", (from object v in attr.Values select ConverValueToString(v)).ToArray<string>());
			return string.Format("{0}: {1}", attr.Name, valueStr);
		}

		/// <summary>
		/// Null returns null, which string.Join renders as an empty string.
		/// </summary>
		private static string ConverValueToString(object value) {
			if (value == null)
				return null;
			if (value is byte[]) {
				byte[] byteVal = ((byte[]) value);
				// A 16-byte array is shown as a Guid in "D" format; other byte arrays appear as
				// hyphen-separated hex pairs, such as 0A-FF.
				if (byteVal.Length == 16)
					return (new Guid(byteVal)).ToString("D");
				return BitConverter.ToString(byteVal);
			}
			return value.ToString();
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a SQL string literal, and treats null
		/// as an empty string: O'x becomes O''x.
		/// </summary>
		private static string EscapeSqlString(string value) {
			return (value ?? string.Empty).Replace("'", "''");
		}

		/// <summary>
		/// GROUP BY returns each anchor in the duplicates table once, however many source rows
		/// share it.
		/// </summary>
		private Guid[] GetDuplicatedObjectIds() {
			var sqlText = string.Format(
				"SELECT [{0}] FROM [{1}] GROUP BY [{0}]",
				ImportedDuplicatesTable.ObjectIdColumn.Name, ImportedDuplicatesTable.TableName);
			using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection()) {
				var result = dbConnection.GetQueryResult(sqlText);
				// The first column of each result row is read as a Guid, and the results are
				// collected before the connection is disposed.
				return (from s in result select s.GetGuid(0)).ToArray<Guid>();
			}
		}
	}
}
