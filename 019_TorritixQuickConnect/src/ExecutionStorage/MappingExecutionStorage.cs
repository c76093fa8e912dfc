/*
 * Ties together every per-run table for one mapping run between two connections. The constructor
 * only builds table descriptions named from the same run id and wires them into a source-side
 * ImportExecutionStorage, a target-side ImportExecutionStorage and a MappingOperationsImpl. No
 * database work happens there; CreateTables makes the twelve tables on a given connection and
 * DropTables removes them. Callers reach the import side through GetImportStorage, which picks
 * source or target by connection id, and the mapping side through MappingOperations.
 */
using System;
using Torritix.QuickConnect.QcDbConnection;
using NLog;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Represents storage of objects to be imported from connectors
    /// Not thread safe!
    /// 
    /// All logic related to import is encapsulated here:
    /// Gathering temporary results, clean up at the end etc...
    /// 
    /// <para>Notice: this class does not store information on what was mapped - it is done by
    /// Mapper derivatives.
    /// </para>
    /// </summary>
    internal class MappingExecutionStorage : IMappingExecutionStorage
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One cookies table is shared by both import storages, while each other import table
        /// exists once per side.
        /// </summary>
        private readonly ImportCookiesTable importCookiesTable;
        private readonly ImportDataTable sourceImportDataTable;
        /// <summary>
        /// Each import table is constructed with true for the source side and false for the target
        /// side.
        /// </summary>
        private readonly QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable sourceImportedDuplicatesTable;
        private readonly ImportedReferencesTable sourceReferencesTable;
        private readonly LoadedReferencesTable sourceLoadedReferencesTable;

        private readonly ImportDataTable targetImportDataTable;
        private readonly QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable targetImportedDuplicatesTable;
        private readonly ImportedReferencesTable targetReferencesTable;
        private readonly LoadedReferencesTable targetLoadedReferencesTable;

        private readonly MappedTable mappedTable;
        private readonly MappingDataTable mappingDataTable;
        private readonly ClearMappingTable clearMappingTable;

        private readonly long runId;

        private readonly ServiceModel.Internal.IMappingRunConfiguration runConfig;
        private readonly ImportExecutionStorage sourceImportStorage;
        private readonly ImportExecutionStorage targetImportStorage;

        private readonly IMappingOperations mappingOperations;

        /// <summary>
        /// Connection1Id of the linked types pair becomes the source side and Connection2Id the
        /// target side, and IsSourceSide relies on this assignment.
        /// </summary>
        public MappingExecutionStorage(long runId, ServiceModel.Internal.IMappingRunConfiguration runConfiguration,
                                       IQcDbConnectionProvider connectionProvider)
        { 
            this.runId = runId;
            runConfig = runConfiguration;
            importCookiesTable = new ImportCookiesTable(runId);
            sourceImportDataTable = new ImportDataTable(runId, true);
            sourceReferencesTable = new ImportedReferencesTable(runId, true);
            sourceImportedDuplicatesTable = new QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable(runId, true);
            sourceLoadedReferencesTable = new LoadedReferencesTable(runId, true);

            targetImportDataTable = new ImportDataTable(runId, false);
            targetImportedDuplicatesTable = new QcProjects.ExecutionStorage.Tables.ImportedDuplicatesTable(runId, false);
            targetReferencesTable = new ImportedReferencesTable(runId, false);
            targetLoadedReferencesTable = new LoadedReferencesTable(runId, false);


            mappedTable = new MappedTable(runId);
            // The mapping data table takes its columns from the pair's mapping rules, so the rule
            // set is fixed for the run once this table is built.
            mappingDataTable = new MappingDataTable(runId, runConfiguration.LinkedTypesPairConfiguration.MappingRules);
            clearMappingTable = new ClearMappingTable(runId);




            System.Guid connectionId1 = runConfiguration.LinkedTypesPairConfiguration.Connection1Id;
            var connection1 = runConfiguration.Connection(connectionId1);
            var objectType1 = runConfiguration.LinkedTypesPairConfiguration.ObjectType[connectionId1];
            // Only the attributes configured for import of this side's object type are handed to
            // the import storage.
            var attributes1 = runConfiguration.AttributesForImport(connectionId1)[objectType1];
            sourceImportStorage = new ImportExecutionStorage(connection1, objectType1, attributes1, sourceImportDataTable,
                                                       sourceReferencesTable, sourceLoadedReferencesTable,
                                                       importCookiesTable, sourceImportedDuplicatesTable,
                                                       connectionProvider,
                                                       runConfiguration.ConnectorConfig(connectionId1).
                                                           SupportsCascadeImport);

            System.Guid connectionId2 = runConfiguration.LinkedTypesPairConfiguration.Connection2Id;
            var connection2 = runConfiguration.Connection(connectionId2);
            var objectType2 = runConfiguration.LinkedTypesPairConfiguration.ObjectType[connectionId2];
            var attributes2 = runConfiguration.AttributesForImport(connectionId2)[objectType2];
            targetImportStorage = new ImportExecutionStorage(connection2, objectType2, attributes2, targetImportDataTable,
                                                             targetReferencesTable, targetLoadedReferencesTable,
                                                             importCookiesTable, targetImportedDuplicatesTable,
                                                             connectionProvider,
                                                             runConfiguration.ConnectorConfig(connectionId2).
                                                                 SupportsCascadeImport);

            // The mapping operations receive the three mapping tables, both import storages and
            // the connection provider.
            mappingOperations = new MappingOperationsImpl(mappedTable, mappingDataTable, clearMappingTable,
                                                          sourceImportStorage, targetImportStorage, connectionProvider);
        }

        /// <summary>
        /// Creates all twelve tables: the shared cookies table first, then the four source import
        /// tables, the four target import tables, and finally the three mapping tables.
        /// </summary>
        internal void CreateTables(IQcDbConnection dbConnection)
        {
            dbConnection.CreateTable(importCookiesTable);
            dbConnection.CreateTable(sourceImportDataTable);
            dbConnection.CreateTable(sourceImportedDuplicatesTable);
            dbConnection.CreateTable(sourceReferencesTable);
            dbConnection.CreateTable(sourceLoadedReferencesTable);
            dbConnection.CreateTable(targetImportDataTable);
            dbConnection.CreateTable(targetImportedDuplicatesTable);
            dbConnection.CreateTable(targetReferencesTable);
            dbConnection.CreateTable(targetLoadedReferencesTable);
            dbConnection.CreateTable(mappedTable);
            dbConnection.CreateTable(mappingDataTable);
            dbConnection.CreateTable(clearMappingTable);
        }

        /// <summary>
        /// Drops the same twelve tables in the same order in which CreateTables creates them.
        /// </summary>
        internal void DropTables(IQcDbConnection dbConnection)
        {
            dbConnection.DropTable(importCookiesTable);
            dbConnection.DropTable(sourceImportDataTable);
            dbConnection.DropTable(sourceImportedDuplicatesTable);
            dbConnection.DropTable(sourceReferencesTable);
            dbConnection.DropTable(sourceLoadedReferencesTable);
            dbConnection.DropTable(targetImportDataTable);
            dbConnection.DropTable(targetImportedDuplicatesTable);
            dbConnection.DropTable(targetReferencesTable);
            dbConnection.DropTable(targetLoadedReferencesTable);
            dbConnection.DropTable(mappedTable);
            dbConnection.DropTable(mappingDataTable);
            dbConnection.DropTable(clearMappingTable);
        }

        public long RunId
        {
            get { return runId; }
        }

        public ServiceModel.Internal.IMappingRunConfiguration RunConfiguration
        {
            get { return runConfig; }
        }

        public IImportExecutionStorage GetImportStorage(Guid connectionId)
        {
            // A connection id that matches neither configured side throws from IsSourceSide
            // instead of falling through to the target.
            return IsSourceSide(connectionId) ? sourceImportStorage : targetImportStorage;
        }

        public IMappingOperations MappingOperations
        {
            get { return mappingOperations; }
        }

        /// <summary>
        /// The source storage is checked first, so if both sides had the same connection id it
        /// would resolve to the source side.
        /// </summary>
        private bool IsSourceSide(Guid connectionId)
        {
            if (Equals(sourceImportStorage.ConnectionId, connectionId))
            {
                return true;
            }
            if (Equals(targetImportStorage.ConnectionId, connectionId))
            {
                return false;
            }
            // An id that matches neither side throws ArgumentOutOfRangeException naming the
            // connectionId parameter.
            throw new ArgumentOutOfRangeException("connectionId");
        }
    }
}
