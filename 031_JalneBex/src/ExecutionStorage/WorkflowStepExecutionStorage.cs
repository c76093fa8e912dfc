/*
 * Keeps the database tables for one workflow step run and reads and writes the synchronization
 * operations stored in them. The constructor builds table objects keyed by the workflow run id and
 * step run id. It hands the source, target and shared cookie tables to two import storages and to
 * a mapping-operations object, so all of them work on the same per-run tables. Operation blanks
 * are read from the import and mapped tables, chosen by the step's sync type (provision, update or
 * deprovision). Saved operations and reference values are written by bulk insert and read back by
 * queries that join to the import tables. CreateTables must run before any read or write;
 * DropTables removes the tables when the run's storage is no longer needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using NLog;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.BulkInsert;
using JalneBex.QcProjects.Tables;
using JalneBex.ServiceModel;
using JalneBex.SyncHistory;

namespace JalneBex.ExecutionStorage
{
	/// <summary>
	/// Step execution storage implementation.
	/// </summary>
	internal class WorkflowStepExecutionStorage: IWorkflowStepExecutionStorage, IWorkflowStepOperations
	{
		#region Fields

		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Table, holding import cookies.
		/// </summary>
		private readonly ImportCookiesTable importCookiesTable;

		/// <summary>
		/// Source import data table.
		/// </summary>
		private readonly ImportDataTable sourceImportDataTable;

		/// <summary>
		/// Source references table.
		/// </summary>
		private readonly ImportedReferencesTable sourceReferencesTable;

		/// <summary>
		/// Target import data table.
		/// </summary>
		private readonly ImportDataTable targetImportDataTable;

		/// <summary>
		/// Target references table.
		/// </summary>
		private readonly ImportedReferencesTable targetReferencesTable;

		/// <summary>
		/// Table to store information about mapping results.
		/// </summary>
		private readonly MappedTable mappedTable;

		/// <summary>
		/// Table for mapping data. Contains normalized mapping rules.
		/// </summary>
		private readonly MappingDataTable mappingDataTable;

		/// <summary>
		/// Helper table for operations requests.
		/// </summary>
		private readonly OperationsTable operationsTable;

		/// <summary>
		/// Helper table for reference attributes operations requests.
		/// </summary>
		private readonly OperationReferencesTable operationReferencesTable;

		/// <summary>
		/// References dictionary table.
		/// </summary>
		private readonly ReferencesDictionaryTable referencesDictionaryTable;

		/// <summary>
		/// Id of corresponding workflow run.
		/// </summary>
		private readonly long workflowRunId;

		/// <summary>
		/// Step run id.
		/// </summary>
		private readonly long stepRunId;

		/// <summary>
		/// Internal data for step execution.
		/// </summary>
		private readonly IWorkflowStepRunConfiguration runConfig;

		/// <summary>
		/// Service to provide information about step run database connection.
		/// </summary>
		private readonly IQcDbConnectionProvider connectionProvider;

		/// <summary>
		/// Source import storage.
		/// </summary>
		private readonly ImportExecutionStorage sourceImportStorage;

		/// <summary>
		/// Target import storage.
		/// </summary>
		private readonly ImportExecutionStorage targetImportStorage;

		/// <summary>
		/// Mapping operations.
		/// </summary>
		private readonly IMappingOperations mappingOperations;

		#endregion

		/// <summary>
		/// Creates instance of <see cref="WorkflowStepExecutionStorage"/> class.
		/// </summary>
		/// <param name="workflowRunId">Workflow run Id.</param>
		/// <param name="stepRunId">Step run Id.</param>
		/// <param name="runConfiguration">Internal step execution configuration data.</param>
		/// <param name="connectionProvider">Service to provide information about step run database connection.</param>
		public WorkflowStepExecutionStorage(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration, IQcDbConnectionProvider connectionProvider)
		{
			// Every table object below is named from the same run id and step run id, so one
			// instance reads and writes only its own step run's tables.
			this.workflowRunId = workflowRunId;
			this.stepRunId = stepRunId;
			runConfig = runConfiguration;
			this.connectionProvider = connectionProvider;
			importCookiesTable = new ImportCookiesTable(workflowRunId, stepRunId);
			// The boolean picks the source side (true) or the target side (false), giving separate
			// import and reference tables for each side.
			sourceImportDataTable = new ImportDataTable(workflowRunId, stepRunId, true);
			sourceReferencesTable = new ImportedReferencesTable(workflowRunId, stepRunId, true);
			targetImportDataTable = new ImportDataTable(workflowRunId, stepRunId, false);
			targetReferencesTable = new ImportedReferencesTable(workflowRunId, stepRunId, false);
			mappedTable = new MappedTable(workflowRunId, stepRunId);
			// The mapping rules for this step come from the linked object type pair that the step
			// configuration selects by id; they go into the mapping data table.
			var linkedTypesPair = runConfiguration.ConnectionsPairConfiguration.LinkedObjectTypePairs[runConfiguration.StepConfig.LinkedObjectTypesPairId];
			mappingDataTable = new MappingDataTable(workflowRunId, stepRunId, linkedTypesPair.MappingRules);
			operationsTable = new OperationsTable(workflowRunId, stepRunId);
			operationReferencesTable = new OperationReferencesTable(workflowRunId, stepRunId);
			referencesDictionaryTable = new ReferencesDictionaryTable(workflowRunId, stepRunId);

			// The table objects must exist before this point, because each import storage gets its
			// data and reference tables plus the cookie table, which both sides share.
			sourceImportStorage = new ImportExecutionStorage(runConfiguration.SourceConnection, runConfiguration.StepConfig.SourceObjectType,
				runConfiguration.SourceAttributesForImport, sourceImportDataTable, sourceReferencesTable,
				importCookiesTable, connectionProvider);
			targetImportStorage = new ImportExecutionStorage(runConfiguration.TargetConnection, runConfiguration.StepConfig.TargetObjectType,
				runConfiguration.TargetAttributesForImport, targetImportDataTable, targetReferencesTable,
				importCookiesTable, connectionProvider);
			// The mapping operations work on the same mapped and mapping data tables and on both
			// import storages that this class reads later when it builds blanks.
			mappingOperations = new MappingOperationsImpl(mappedTable, mappingDataTable, null,
				sourceImportStorage, targetImportStorage, connectionProvider);
		}

		#region Properties
		/// <summary>
		/// Gets the mapped table.
		/// </summary>
		/// <value>The mapped table.</value>
		internal MappedTable MappedTable { get { return mappedTable; } }

		/// <summary>
		/// Gets workflow run id.
		/// </summary>
		public long WorkflowRunId
		{
			get { return workflowRunId; }
		}

		/// <summary>
		/// Gets workflow step id.
		/// </summary>
		public long StepRunId
		{
			get { return stepRunId; }
		}

		/// <summary>
		/// Returns the configuration given to the constructor; the sync type that later switches
		/// read comes from it.
		/// </summary>
		public IWorkflowStepRunConfiguration RunConfiguration
		{
			get
			{
				return runConfig;
			}
		}

		/// <summary>
		/// Gets source import storage.
		/// </summary>
		public IImportExecutionStorage SourceImportStorage
		{
			get
			{
				return sourceImportStorage;
			}
		}

		/// <summary>
		/// Gets target import storage.
		/// </summary>
		public IImportExecutionStorage TargetImportStorage
		{
			get
			{
				return targetImportStorage;
			}
		}

		/// <summary>
		/// Gets workflow step operations service.
		/// </summary>
		public IWorkflowStepOperations WorkflowStepOperations
		{
			// The class implements IWorkflowStepOperations itself, so it returns itself instead of
			// a separate object.
			get { return this; }
		}

		/// <summary>
		/// Gets mapping operations.
		/// </summary>
		public IMappingOperations MappingOperations
		{
			get
			{
				return mappingOperations;
			}
		}
		#endregion

		public ReferencesDictionary CreateReferencesDictionary()
		{
			// Each call builds a new dictionary over the same references dictionary table and
			// connection provider.
			return new ReferencesDictionary(referencesDictionaryTable, connectionProvider);
		}

		/// <summary>
		/// Builds the calculator eagerly, so an unknown sync type throws at call time. Each
		/// calculator gets the same pair configuration, import storages and connection provider.
		/// </summary>
		public IReferenceOperationValuesCalculator CreateReferencesCalculator()
		{
			switch (runConfig.StepConfig.StepSyncSettings.Type)
			{
				case SyncSettingsType.Provision:
					return new ProvisionReferencesCalculator(runConfig.ConnectionsPairConfiguration, sourceImportStorage, targetImportStorage, connectionProvider);
				case SyncSettingsType.Update:
					return new UpdateReferencesCalculator(runConfig.ConnectionsPairConfiguration, sourceImportStorage, targetImportStorage, connectionProvider);
				case SyncSettingsType.Deprovision:
					return new DeprovisionReferencesCalculator(runConfig.ConnectionsPairConfiguration, sourceImportStorage, targetImportStorage, connectionProvider);
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Numbers blanks from 1 in the order they are yielded, for example 1, 2, 3 for three
		/// blanks. Because this is an iterator, the switch and any exception run only on the first
		/// MoveNext, and each new enumeration starts again at 1.
		/// </summary>
		public IEnumerable<ITestModeOperationBlank> GetOperationBlanks()
		{
			int counter = 0;
			switch (runConfig.StepConfig.StepSyncSettings.Type)
			{
				case SyncSettingsType.Provision:
					foreach (var blank in GetProvisionOperationBlanks())
					{
						blank.OperationId = ++counter;
						yield return blank;
					}
					break;
				case SyncSettingsType.Update:
					foreach (var blank in GetUpdateOperationBlanks())
					{
						blank.OperationId = ++counter;
						yield return blank;
					}
					break;
				case SyncSettingsType.Deprovision:
					foreach (var blank in GetDeprovisionOperationBlanks())
					{
						blank.OperationId = ++counter;
						yield return blank;
					}
					break;
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Streams the operations into the operations table through one connection that is disposed
		/// after the insert ends.
		/// </summary>
		public void SaveOperations(IEnumerable<IOperation> operations)
		{
			using (var conn = connectionProvider.CreateDbConnection())
			{
				using (var bulkInsert = 
					conn.CreateBulkInserter(operationsTable, OperationsConverter.GetConveter(operationsTable)))
				{
					// Rows are sent in batches of 1000. This insert passes a timeout of 0, while
					// the reference-values insert passes an explicit three-hour value.
					bulkInsert.BatchSize = 1000;
					bulkInsert.BulkInsertTimeout = 0;
					// The wrapper lets the bulk inserter pull operations from the enumerable as it
					// writes, instead of collecting them first.
					bulkInsert.WriteToServer(new InternalAsyncIterator<IOperation>(operations));
				}
			}
		}

		public void SaveReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
		{
			// The converter is tied to the root operation and attribute name, so each inserted row
			// carries those values as well as its own value.
			var converter = OperationsConverter.GetReferenceConveter(operationReferencesTable, rootOperation, refAttrName);
			using (var conn = connectionProvider.CreateDbConnection())
			{
				using (var bulkInsert = conn.CreateBulkInserter(operationReferencesTable, converter))
				{
					bulkInsert.BatchSize = 1000;
					bulkInsert.BulkInsertTimeout = 3 * 60 * 60; // 3 hours
					bulkInsert.WriteToServer(new InternalAsyncIterator<IRefAttributeOperationValue>(values));
				}
			}
		}

		public int GetOperationsCount()
		{
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				// Counts every row of the operations table, with no filter.
				return dbConnection.SelectCount(operationsTable.TableName);
			}
		}

		public int GetReferenceOperationValuesCount(IOperation rootOperation, string refAttrName)
		{
			// Only TestModeOperation instances carry the OperationId that reference rows are keyed
			// by, so any other operation type, and null, throws.
			TestModeOperation tempOper = rootOperation as TestModeOperation;
			if (tempOper == null)
				throw new InvalidOperationException();
			// Rows match when both the owning operation id and the reference attribute name are
			// equal.
			var filters = new EqualColumnFilter[] {
				new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, tempOper.OperationId),
				new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName)
			};
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				return dbConnection.SelectCount(operationReferencesTable.TableName, filters);
			}
		}

		public int GetReferenceOperationValuesCount(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation)
		{
			TestModeOperation tempOper = rootOperation as TestModeOperation;
			if (tempOper == null)
				throw new InvalidOperationException();
			var filters = new EqualColumnFilter[] {
				new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, tempOper.OperationId),
				new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName),
				new EqualColumnFilter(OperationReferencesTable.OperationColumn, (byte)attributeOperation),
			};
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				return dbConnection.SelectCount(operationReferencesTable.TableName, filters);
			}
		}

		public IEnumerable<IOperation> GetOperations()
		{
			// An empty filter array and a limit of -1 return all operations with no top limit.
			return GetOperations(EmptyArray<OperationPropertyFilter>.Instance, -1);
		}

		public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName)
		{
			// Passes no filters and -1, so every value stored for this operation and attribute is
			// returned.
			return GetReferenceOperationValues(rootOperation, refAttrName, EmptyArray<PropertyFilter>.Instance, -1);
		}

		public IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation)
		{
			return GetReferenceOperationValues(rootOperation, refAttrName, attributeOperation, EmptyArray<PropertyFilter>.Instance, -1);
		}

		/// <summary>
		/// Gets the operations.
		/// </summary>
		/// <param name="filters">The filters.</param>
		/// <param name="topNumber">The top number.</param>
		/// <returns>Collection of <see cref="IOperation"/> objects.</returns>
		/// <remarks>In general implementation, if topNumber param is equal or less then 0, there would be applied no top filter.</remarks>
		public IEnumerable<IOperation> GetOperations(OperationPropertyFilter[] filters, int topNumber)
		{
			// The type is fixed for the whole step, so it is worked out once here and set on every
			// operation that is read.
			OperationType opType = GetOperationsType();
			// create internal query for all system entry objects
			var strBldr = new StringBuilder();
			// t1 is the operations table, t2 the source import table and t3 the target import
			// table. The aliases are the names that CreateOperation and the column filters read.
			strBldr.AppendFormat("select t2.{0} as sourceId, t2.{1} as SourceObject, t3.{0} as targetId, t3.{1} as TargetObject, t1.{2} as Request, t1.{3} as OperationId",
				ImportDataTable.IdColumn.Name, ImportDataTable.SystemEntryColumn.Name, OperationsTable.RequestColumn.Name, OperationsTable.IdColumn.Name);
			strBldr.AppendFormat(" from [{0}] t1 with(nolock)", operationsTable.TableName);
			// Left outer joins keep operations that have only a source id or only a target id; the
			// missing side comes back as NULL, and CreateOperation checks for that.
			strBldr.AppendFormat(" left outer join [{0}] t2 with(nolock) on t1.{1} = t2.{2}", sourceImportStorage.ImportTable.TableName,
				OperationsTable.SourceIdColumn.Name, ImportDataTable.IdColumn.Name);
			strBldr.AppendFormat(" left outer join [{0}] t3 with(nolock) on t1.{1} = t3.{2}", targetImportStorage.ImportTable.TableName,
				OperationsTable.TargetIdColumn.Name, ImportDataTable.IdColumn.Name);
			string queryStr = strBldr.ToString();
			ColumnFilter[] filtersArr = EmptyArray<ColumnFilter>.Instance;
			// Filters map to the query aliases SourceObject, TargetObject and Request, not to
			// table columns. With no filters the empty array is used.
			if (filters.Length > 0)
			{
				filtersArr = ColumnFilterUtils.CreateOperationColumnFilters(filters, "SourceObject", "TargetObject", "Request").ToArray();
			}
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				// The limit is set on the connection before the query. The connection stays open
				// until enumeration ends or the enumerator is disposed, because it sits inside the
				// iterator.
				dbConnection.SelectResultsLimit = topNumber;
				foreach (var dr in dbConnection.GetFilteredQueryResult(queryStr, filtersArr))
				{
					IOperation oper = CreateOperation(dr, opType);
					yield return oper;
				}
			}
		}

		public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, PropertyFilter[] filters, int topNumber)
		{
			TestModeOperation tempOper = rootOperation as TestModeOperation;
			if (tempOper == null)
				throw new InvalidOperationException();
			TableColumn[] fieldArr = new TableColumn[] { OperationReferencesTable.SystemEntryColumn, OperationReferencesTable.OperationColumn };
			// The list is sized for the two fixed key filters plus one slot for each property
			// filter.
			List<ColumnFilter> filtersCollection = new List<ColumnFilter>(2 + filters.Length);
			filtersCollection.Add(new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, tempOper.OperationId));
			filtersCollection.Add(new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName));
			// Property filters are applied to the serialized system entry column of the reference
			// rows.
			filtersCollection.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, OperationReferencesTable.SystemEntryColumn));
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				dbConnection.SelectResultsLimit = topNumber;
				foreach (var dr in dbConnection.Select(operationReferencesTable.TableName, fieldArr, filtersCollection.ToArray()))
				{
					TestModeRefAttributeOperationValue oper = new TestModeRefAttributeOperationValue();
					oper.RootOperationId = tempOper.OperationId;
					// The system entry is stored as an XML string and is deserialized for each
					// row.
					oper.ValueSystemEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)dr[OperationReferencesTable.SystemEntryColumn.Name]);
					// The column is read as a byte and cast back to the attribute operation enum,
					// the reverse of the cast used when filtering.
					oper.AttributeOperation = (QcAttributeOperation)(byte)dr[OperationReferencesTable.OperationColumn.Name];
					yield return oper;
				}
			}
		}

		public IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation, PropertyFilter[] filters, int topNumber)
		{
			TestModeOperation tempOper = rootOperation as TestModeOperation;
			if (tempOper == null)
				throw new InvalidOperationException();
			// Capacity covers the three fixed key filters (operation id, attribute name, attribute
			// operation) plus the property filters.
			List<ColumnFilter> filtersCollection = new List<ColumnFilter>(3 + filters.Length);
			filtersCollection.Add(new EqualColumnFilter(OperationReferencesTable.OperationIdColumn, tempOper.OperationId));
			filtersCollection.Add(new EqualColumnFilter(OperationReferencesTable.ReferenceAttributeNameColumn, refAttrName));
			filtersCollection.Add(new EqualColumnFilter(OperationReferencesTable.OperationColumn, (byte)attributeOperation));
			filtersCollection.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters, OperationReferencesTable.SystemEntryColumn));
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				dbConnection.SelectResultsLimit = topNumber;
				// Only the system entry column is selected, because the attribute operation is
				// already fixed by the filter.
				foreach (var dr in dbConnection.Select(operationReferencesTable.TableName, OperationReferencesTable.SystemEntryColumn, filtersCollection.ToArray()))
				{
					yield return XmlTools.CreateFromXmlString<SystemEntry>((string)dr[OperationReferencesTable.SystemEntryColumn.Name]);
				}
			}
		}

		private OperationType GetOperationsType()
		{
			// Maps each sync settings type to the matching operation type; any other value throws.
			switch (runConfig.StepConfig.StepSyncSettings.Type)
			{
				case SyncSettingsType.Provision:
					return OperationType.Provisioning;
				case SyncSettingsType.Update:
					return OperationType.Updating;
				case SyncSettingsType.Deprovision:
					return OperationType.Deprovisioning;
				default:
					throw new InvalidOperationException();
			}
		}

		private IEnumerable<TestModeOperationBlank> GetProvisionOperationBlanks()
		{
			// Provisioning starts from source import rows whose not-mapped column is not null, so
			// each blank has only its source side filled.
			TableColumn[] colsArr = new TableColumn[] { ImportDataTable.IdColumn, ImportDataTable.SystemEntryColumn, ImportDataTable.LoadedRefAttrsColumn };
			var filter = new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn);
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				foreach (IDataRecord dr in dbConnection.Select(sourceImportStorage.ImportTable.TableName, colsArr, filter))
				{
#pragma warning disable 612
					TestModeOperationBlank blank = CreateOperationBlank(OperationType.Provisioning);
#pragma warning restore 612
					blank.SourceObjectId = (int)dr[ImportDataTable.IdColumn.Name];
					blank.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)dr[ImportDataTable.SystemEntryColumn.Name]);
					// The loaded reference attributes column may be NULL. When it holds XML, the
					// names are read into the blank's existing SourceLoadedRefAttrs collection.
					if (dr[ImportDataTable.LoadedRefAttrsColumn.Name] != DBNull.Value)
					{
						string data = (string)dr[ImportDataTable.LoadedRefAttrsColumn.Name];
						XmlTools.ReadInOuterScope(data, blank.SourceLoadedRefAttrs, (XmlReader r, QcAttributeNameCollection col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
					}
					yield return blank;
				}
			}
		}

		private IEnumerable<TestModeOperationBlank> GetUpdateOperationBlanks()
		{
			// Update blanks come from mapped source and target pairs, so both sides of each blank
			// are set.
			string queryStr = GetMappedObjectsQuery();
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				foreach (IDataRecord dr in dbConnection.GetQueryResult(queryStr))
				{
#pragma warning disable 612
					TestModeOperationBlank blank = CreateOperationBlank(OperationType.Updating);
#pragma warning restore 612
					// These column names are the aliases that GetMappedObjectsQuery defines.
					blank.SourceObjectId = (int)dr["sourceId"];
					blank.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)dr["SourceObject"]);
					if (dr["SourceLoadedRefAttrs"] != DBNull.Value)
					{
						string data = (string)dr["SourceLoadedRefAttrs"];
						XmlTools.ReadInOuterScope<QcAttributeNameCollection>(data, blank.SourceLoadedRefAttrs, (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
					}

					blank.TargetObjectId = (int)dr["targetId"];
					blank.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)dr["TargetObject"]);
					if (dr["TargetLoadedRefAttrs"] != DBNull.Value)
					{
						string data = (string)dr["TargetLoadedRefAttrs"];
						XmlTools.ReadInOuterScope<QcAttributeNameCollection>(data, blank.TargetLoadedRefAttrs, (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
					}

					yield return blank;
				}
			}
		}

		private IEnumerable<TestModeOperationBlank> GetDeprovisionOperationBlanks()
		{
			// The deprovision criteria are flags; each block below runs when its flag is set, so
			// one enumeration can yield blanks from both blocks.
			DeprovisionSyncSettings settings = runConfig.StepConfig.StepSyncSettings.AsDeprovisionSyncSettings;
			using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
			{
				// Example: with Criteria holding only IsDeleted this mask is 0, so mapped pairs
				// are skipped and only the second block runs.
				if (0 != (settings.Criteria & (DeprovisionCriteria.IsDeprovisioned | DeprovisionCriteria.MeetsConditions)))
				{
					string queryStr = GetMappedObjectsQuery();
					// Both blocks run one after the other on this one connection, so this reader
					// is read to the end before the second query starts.
					foreach (IDataRecord dr in dbConnection.GetQueryResult(queryStr))
					{
#pragma warning disable 612
						TestModeOperationBlank blank = CreateOperationBlank(OperationType.Deprovisioning);
#pragma warning restore 612
						blank.SourceObjectId = (int)dr["sourceId"];
						blank.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)dr["SourceObject"]);
						if (dr["SourceLoadedRefAttrs"] != DBNull.Value)
						{
							string data = (string)dr["SourceLoadedRefAttrs"];
							XmlTools.ReadInOuterScope<QcAttributeNameCollection>(data, blank.SourceLoadedRefAttrs, (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
						}

						blank.TargetObjectId = (int)dr["targetId"];
						blank.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)dr["TargetObject"]);
						if (dr["TargetLoadedRefAttrs"] != DBNull.Value)
						{
							string data = (string)dr["TargetLoadedRefAttrs"];
							XmlTools.ReadInOuterScope<QcAttributeNameCollection>(data, blank.TargetLoadedRefAttrs, (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
						}

						yield return blank;
					}
				}
				// This block yields target-only blanks, for objects that are now not mapped and
				// were mapped before.
				if (0 != (settings.Criteria & DeprovisionCriteria.IsDeleted))
				{
					TableColumn[] colsArr = new TableColumn[] { ImportDataTable.IdColumn, ImportDataTable.SystemEntryColumn, ImportDataTable.LoadedRefAttrsColumn };
					// Both not-null filters go to the same Select, so a row is returned only when
					// both columns hold a value.
					IsNotNullColumnFilter[] filtersArr = new IsNotNullColumnFilter[] { 
						new IsNotNullColumnFilter(ImportDataTable.IsNotMappedColumn),
						new IsNotNullColumnFilter(ImportDataTable.IsPreviouslyMappedColumn)
					};
					foreach (IDataRecord dr in dbConnection.Select(targetImportStorage.ImportTable.TableName, colsArr, filtersArr))
					{
#pragma warning disable 612
						TestModeOperationBlank blank = CreateOperationBlank(OperationType.Deprovisioning);
#pragma warning restore 612
						// Only the target side is set; the source fields keep their defaults.
						blank.TargetObjectId = (int)dr[ImportDataTable.IdColumn.Name];
						blank.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)dr[ImportDataTable.SystemEntryColumn.Name]);
						if (dr[ImportDataTable.LoadedRefAttrsColumn.Name] != DBNull.Value)
						{
							string data = (string)dr[ImportDataTable.LoadedRefAttrsColumn.Name];
							XmlTools.ReadInOuterScope<QcAttributeNameCollection>(data, blank.TargetLoadedRefAttrs, (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
						}
						yield return blank;
					}
				}
			}
		}

		private string GetMappedObjectsQuery()
		{
			var strBldr = new StringBuilder();
			// In this query t1 is the mapped table, t2 the target import table and t3 the source
			// import table, which is the reverse of the aliases in GetOperations.
			strBldr.AppendFormat("select t3.{0} as sourceId, t3.{1} as SourceObject, t3.{2} as SourceLoadedRefAttrs, t2.{0} as targetId, t2.{1} as TargetObject, t2.{2} as TargetLoadedRefAttrs",
				ImportDataTable.IdColumn.Name, ImportDataTable.SystemEntryColumn.Name, ImportDataTable.LoadedRefAttrsColumn.Name);
			strBldr.AppendFormat(" from [{0}] t1 with(nolock)", mappedTable.TableName);
			// Inner joins drop any mapped row whose source or target id has no matching import
			// row.
			strBldr.AppendFormat(" inner join [{0}] t2 with(nolock) on t1.{1} = t2.{2}", targetImportStorage.ImportTable.TableName,
				MappedTable.TargetIdColumn.Name, ImportDataTable.IdColumn.Name);
			strBldr.AppendFormat(" inner join [{0}] t3 with(nolock) on t1.{1} = t3.{2}", sourceImportStorage.ImportTable.TableName,
				MappedTable.SourceIdColumn.Name, ImportDataTable.IdColumn.Name);
			return strBldr.ToString();
		}

		/// <summary>
		/// Reads a row of the GetOperations query. OperationId is always cast to int, while each
		/// other column is set only when it is not DBNull.
		/// </summary>
		private TestModeOperation CreateOperation(IDataRecord record, OperationType opType)
		{
			TestModeOperation oper = new TestModeOperation();
			// The run ids and connection ids come from this instance, not from the row, so every
			// operation reports the current step run.
			oper.WorkflowRunId = WorkflowRunId;
			oper.WorkflowStepRunId = stepRunId;
			oper.Type = opType;
			oper.SourceConnectionId = runConfig.StepConfig.SourceConnectionId;
			oper.TargetConnectionId = runConfig.StepConfig.TargetConnectionId;
			oper.OperationId = (int)record["OperationId"];
			if (record["sourceId"] != DBNull.Value)
				oper.SourceObjectId = (int)record["sourceId"];
			if (record["SourceObject"] != DBNull.Value)
				oper.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["SourceObject"]);
			if (record["targetId"] != DBNull.Value)
				oper.TargetObjectId = (int)record["targetId"];
			if (record["TargetObject"] != DBNull.Value)
				oper.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record["TargetObject"]);
			// The request is stored as XML and is deserialized only when the column is present.
			if (record["Request"] != DBNull.Value)
				oper.OperationRequest = XmlTools.CreateFromXmlString<JalneBex.Common.Requests.Request>((string)record["Request"]);
			return oper;
		}

		private TestModeOperationBlank CreateOperationBlank(OperationType opType)
		{
			// Fills only the fields common to every blank; callers set the source and target ids
			// and objects from their own rows.
			var retVal = new TestModeOperationBlank();
			retVal.WorkflowRunId = WorkflowRunId;
			retVal.WorkflowStepRunId = stepRunId;
			retVal.Type = opType;
			retVal.SourceConnectionId = runConfig.StepConfig.SourceConnectionId;
			retVal.TargetConnectionId = runConfig.StepConfig.TargetConnectionId;
			return retVal;
		}

		/// <summary>
		/// Creates tables for step execution storage.
		/// </summary>
		/// <param name="dbConnection">The database connection.</param>
		internal void CreateTables(IQcDbConnection dbConnection)
		{
			// Uses the table objects built in the constructor, so names match what every read and
			// write in this class queries.
			dbConnection.CreateTable(importCookiesTable);
			dbConnection.CreateTable(sourceImportDataTable);
			dbConnection.CreateTable(sourceReferencesTable);
			dbConnection.CreateTable(targetImportDataTable);
			dbConnection.CreateTable(targetReferencesTable);
			dbConnection.CreateTable(mappedTable);
			dbConnection.CreateTable(mappingDataTable);
			dbConnection.CreateTable(operationsTable);
			dbConnection.CreateTable(operationReferencesTable);
		}

		/// <summary>
		/// Drops tables of step execution storage.
		/// </summary>
		/// <param name="dbConnection">The database connection.</param>
		internal void DropTables(IQcDbConnection dbConnection)
		{
			// Drops each table object the constructor built, including the references dictionary
			// table used by CreateReferencesDictionary.
			dbConnection.DropTable(importCookiesTable);
			dbConnection.DropTable(sourceImportDataTable);
			dbConnection.DropTable(sourceReferencesTable);
			dbConnection.DropTable(targetImportDataTable);
			dbConnection.DropTable(targetReferencesTable);
			dbConnection.DropTable(mappedTable);
			dbConnection.DropTable(mappingDataTable);
			dbConnection.DropTable(operationsTable);
			dbConnection.DropTable(operationReferencesTable);
			dbConnection.DropTable(referencesDictionaryTable);
		}
	}
}
