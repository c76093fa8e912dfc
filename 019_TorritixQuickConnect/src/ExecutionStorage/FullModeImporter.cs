/*
 * Writes a stream of import entries into the import table of an import execution storage, using
 * one bulk insert over a single connection. Each entry is turned into a table row by the converter
 * from ImportedDataConverter. EntryImported is raised for each entry as the bulk inserter pulls it
 * from the lazy wrapper in GetEntries.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.BulkInsert;
using Torritix.QuickConnect.QcProjects.ExecutionStorage;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
    internal class FullModeImporter : IImporter
    {
        private readonly ImportExecutionStorage targetStorage;
        private readonly IQcDbConnectionProvider connectionProvider;


        public FullModeImporter(ImportExecutionStorage targetStorage, IQcDbConnectionProvider connectionProvider)
        {
            this.targetStorage = targetStorage;
            this.connectionProvider = connectionProvider;
        }


        #region IImporter Members

        public void ImportEntries(IEnumerable<ImportEntry> entries)
        {
            using (IQcDbConnection dbif = connectionProvider.CreateDbConnection())
            {
                // The converter is built for the target table and its unique id attributes, so
                // each row's object id comes from those attributes.
                using (IBulkInsert<ImportEntry> bulkInserter = dbif.CreateBulkInserter(targetStorage.ImportTable, ImportedDataConverter.GetConverter(targetStorage.ImportTable, targetStorage.UniqueIdAttributes)))
                {
                    bulkInserter.BatchSize = 1000;
                    bulkInserter.BulkInsertTimeout = 0; // no timeout
                    // Entries are pulled lazily, so events fire as each entry is consumed rather
                    // than all up front.
                    bulkInserter.WriteToServer(new InternalAsyncIterator<ImportEntry>(GetEntries(entries)));
                }
            }

        }

        public event System.EventHandler EntryImported;
        public event System.EventHandler EntryImportedWithInfo;

        public Torritix.QuickConnect.ConnectorSpace.ImportedDataContext ImportedDataContext
        {
            get { return targetStorage.ContextForImport; }
        }
        #endregion

        /// <summary>
        /// The event is raised before the yield, so an entry is counted when it is requested, ahead
        /// of being written. Each event reports an EntryCount of 1.
        /// </summary>
        private IEnumerable<ImportEntry> GetEntries(IEnumerable<ImportEntry> entries)
        {
            foreach (ImportEntry importEntry in entries)
            {
                if (EntryImported != null)
                {
                    EntryImported(this, new Torritix.QuickConnect.QcProjects.ExecutionStorage.ImportExecutionStorage.ImportedEntriesEventArgs() { EntryCount = 1 });
                }
                yield return importEntry;
            }
        }
    }

}
