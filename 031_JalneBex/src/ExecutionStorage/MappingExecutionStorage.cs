/*
 * Ties together everything one mapping run keeps in the database. It builds eight tables named
 * from the run id. It creates a source and a target ImportExecutionStorage: the source comes from
 * Connection1Id, and the target from Connection2Id. The two import storages share one cookies
 * table. It also builds a MappingOperationsImpl over the mapped, mapping-data and clear-mapping
 * tables and both import storages. CreateTables and DropTables act on the same eight tables in the
 * same order. GetImportStorage picks a side by connection id.
 */
using NLog;
using JalneBex.QcDbConnection;
using JalneBex.ExecutionStorage;
using JalneBex.SyncHistory;

namespace JalneBex.ExecutionStorage {
	/// <summary>
	/// Stores mapping runs. Contains business logic for importing data from import storages and performing mapping
	/// </summary>
	internal class MappingExecutionStorage : IMappingExecutionStorage {
		private readonly ImportCookiesTable importCookiesTable;
		private readonly ImportDataTable sourceImportDataTable;
		private readonly ImportedReferencesTable sourceReferencesTable;
		private readonly ImportDataTable targetImportDataTable;
		private readonly ImportedReferencesTable targetReferencesTable;
		private readonly MappedTable mappedTable;
		private readonly MappingDataTable mappingDataTable;
		private readonly ClearMappingTable clearMappingTable;

		private readonly long runId;
		private readonly IMappingRunConfiguration runConfig;
		private readonly ImportExecutionStorage sourceImportStorage;
		private readonly ImportExecutionStorage targetImportStorage;
		private readonly IMappingOperations mappingOperations;

		/// <summary>
		/// The constructor only builds table descriptions and helper objects, and it does not touch
		/// the database. The tables exist only after CreateTables runs on a connection.
		/// </summary>
		public MappingExecutionStorage(long runId, IMappingRunConfiguration runConfiguration,
		                               IQcDbConnectionProvider connectionProvider) {
			this.runId = runId;
			runConfig = runConfiguration;
			// There is a single cookies table, and it is passed to both import storages below.
			importCookiesTable = new ImportCookiesTable(runId);
			sourceImportDataTable = new ImportDataTable(runId, true);
			sourceReferencesTable = new ImportedReferencesTable(runId, true);
			targetImportDataTable = new ImportDataTable(runId, false);
			targetReferencesTable = new ImportedReferencesTable(runId, false);
			mappedTable = new MappedTable(runId);
			// The mapping data columns are fixed here from the pair's mapping rules. CreateTables
			// later uses exactly this layout.
			mappingDataTable = new MappingDataTable(runId, runConfiguration.LinkedTypesPairConfiguration.MappingRules);
			clearMappingTable = new ClearMappingTable(runId);

			// Connection1Id is treated as the source side. The same id is used to look up the
			// object type and the attributes to import.
			var sourceConnectionId = runConfiguration.LinkedTypesPairConfiguration.Connection1Id;
			var sourceDestination = runConfiguration.Connection(sourceConnectionId);
			var sourceObjectType = runConfiguration.LinkedTypesPairConfiguration.ObjectType[sourceConnectionId];
			var sourceImportedAttributes = runConfiguration.AttributesForImport(sourceConnectionId);
			sourceImportStorage = new ImportExecutionStorage(
				sourceDestination, sourceObjectType, sourceImportedAttributes, sourceImportDataTable,
				sourceReferencesTable, importCookiesTable, connectionProvider);

			// Connection2Id is treated as the target side and is resolved the same way as the
			// source side.
			var targetConnectionId = runConfiguration.LinkedTypesPairConfiguration.Connection2Id;
			var targetDestination = runConfiguration.Connection(targetConnectionId);
			var targetObjectType = runConfiguration.LinkedTypesPairConfiguration.ObjectType[targetConnectionId];
			var targetImportedAttributes = runConfiguration.AttributesForImport(targetConnectionId);
			targetImportStorage = new ImportExecutionStorage(
				targetDestination, targetObjectType, targetImportedAttributes, targetImportDataTable,
				targetReferencesTable, importCookiesTable, connectionProvider);

			#region Mapping implementation classes

			mappingOperations = new MappingOperationsImpl(mappedTable, mappingDataTable, clearMappingTable,
			                                              sourceImportStorage, targetImportStorage, connectionProvider);

			#endregion Mapping implementation classes
		}

		/// <summary>
		/// Creates all eight tables through the given connection, starting with the shared cookies
		/// table and then the source and target tables. DropTables mirrors this list.
		/// </summary>
		internal void CreateTables(IQcDbConnection dbConnection) {
			dbConnection.CreateTable(importCookiesTable);
			dbConnection.CreateTable(sourceImportDataTable);
			dbConnection.CreateTable(sourceReferencesTable);
			dbConnection.CreateTable(targetImportDataTable);
			dbConnection.CreateTable(targetReferencesTable);
			dbConnection.CreateTable(mappedTable);
			dbConnection.CreateTable(mappingDataTable);
			dbConnection.CreateTable(clearMappingTable);
		}

		internal void DropTables(IQcDbConnection dbConnection) {
			dbConnection.DropTable(importCookiesTable);
			dbConnection.DropTable(sourceImportDataTable);
			dbConnection.DropTable(sourceReferencesTable);
			dbConnection.DropTable(targetImportDataTable);
			dbConnection.DropTable(targetReferencesTable);
			dbConnection.DropTable(mappedTable);
			dbConnection.DropTable(mappingDataTable);
			dbConnection.DropTable(clearMappingTable);
		}

		public long RunId { get { return runId; } }

		public IMappingRunConfiguration RunConfiguration { get { return runConfig; } }

		/// <summary>
		/// An id that matches neither storage throws ArgumentOutOfRangeException from IsSourceSide.
		/// </summary>
		public IImportExecutionStorage GetImportStorage(System.Guid connectionId) {
			return IsSourceSide(connectionId) ? sourceImportStorage : targetImportStorage;
		}

		public IMappingOperations MappingOperations { get { return mappingOperations; } }

		/// <summary>
		/// The source storage is checked first, so if both sides had the same connection id, the
		/// source storage would be chosen.
		/// </summary>
		private bool IsSourceSide(System.Guid connectionId) {
			if (sourceImportStorage.ConnectionId.Equals(connectionId)) return true;
			if (targetImportStorage.ConnectionId.Equals(connectionId)) return false;
			throw new System.ArgumentOutOfRangeException("connectionId");
		}

		#region Logging

		static readonly Logger log = LogManager.GetCurrentClassLogger();

		#endregion Logging
	}
}
