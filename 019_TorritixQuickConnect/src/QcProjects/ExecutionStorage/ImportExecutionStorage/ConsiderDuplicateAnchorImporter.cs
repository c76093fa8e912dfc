/*
 * Imports entries into execution storage while tracking entries that share an anchor. Each entry
 * gets its own transaction on one shared connection: an anchor is built from the unique id
 * attributes and looked up in the import table. A new anchor is just inserted. A repeated anchor
 * copies the stored original (once) and the new entry into the duplicates table, may fill the new
 * entry's missing attributes from the original, deletes the old import row and inserts the new
 * one. Two events report counted entries to subscribers.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.ExecutionStorage.Tables;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.QcProjects.ExecutionStorage.ImportExecutionStorage
{
    class ConsiderDuplicateAnchorImporter : IImporter
    {
        private readonly Torritix.QuickConnect.ExecutionStorage.ImportExecutionStorage _targetStorage;
        private readonly IQcDbConnectionProvider _connectionProvider;
        private readonly AnchorStrategy _anchorStrategy;
        /// <summary>
        /// Decides whether the copied original raises EntryImportedWithInfo and whether attributes
        /// are merged from it.
        /// </summary>
        private readonly bool _supportsCascadeImport;

        public ConsiderDuplicateAnchorImporter(Torritix.QuickConnect.ExecutionStorage.ImportExecutionStorage targetStorage, IQcDbConnectionProvider connectionProvider, AnchorStrategy anchorStrategy, bool supportsCascadeImport)
        {
            _targetStorage = targetStorage;
            _connectionProvider = connectionProvider;
            _anchorStrategy = anchorStrategy;
            _supportsCascadeImport = supportsCascadeImport;
        }

        public Torritix.QuickConnect.ConnectorSpace.ImportedDataContext ImportedDataContext
        {
            get { return _targetStorage.ContextForImport; }
        }

        public void ImportEntries(IEnumerable<ImportEntry> entries)
        {
            var insertConverter = ImportedDataConverter.GetConverter(_targetStorage.ImportTable, _targetStorage.UniqueIdAttributes);
            var duplicateConverter = ImportedDataConverter.GetConverter(_targetStorage.ImportedDuplicatesTable, _targetStorage.UniqueIdAttributes);

            using (var dbConnection = _connectionProvider.CreateDbConnection())
            {
                foreach (var importEntry in entries)
                {
                    using (var transaction = dbConnection.BeginTransaction())
                    {
                        // The anchor is the object id key used to match rows in both the import
                        // and duplicates tables.
                        var anchor = AnchorBuilder.CreateAnchor(importEntry.Entry, _targetStorage.UniqueIdAttributes);

                        var count = dbConnection.SelectCount(_targetStorage.ImportTable.TableName,
                                                             new EqualColumnFilter(ImportDataTable.ObjectIdColumn, anchor));
                        
                        // A count above zero means an entry with the same anchor is already in the
                        // import table.
                        if (count > 0)
                        {
                            // check if this is the first duplicate
                            if (dbConnection.SelectCount(_targetStorage.ImportedDuplicatesTable.TableName, new EqualColumnFilter(ImportedDuplicatesTable.ObjectIdColumn, anchor)) == 0)
                            {
                                // add original entry to duplicate table
                                var original = _targetStorage.GetObject(anchor, dbConnection);
                                var originalTableEntry = duplicateConverter(original);
                                // Copied only on the first repeat, so three entries with one
                                // anchor leave three rows in the duplicates table: original plus
                                // second on the second entry, then the third alone.
                                dbConnection.InsertTableRecord(_targetStorage.ImportedDuplicatesTable.TableName, originalTableEntry);

                                // With cascade import enabled the copied original raises no event.
                                if (!_supportsCascadeImport && EntryImportedWithInfo != null)
                                {
                                    EntryImportedWithInfo.Invoke(this, new ImportedEntriesEventArgs {EntryCount = 1});
                                }
                            }
                            
                            // add actual entry to duplicate table
                            var dbEntry = duplicateConverter(importEntry.Entry);
                            dbConnection.InsertTableRecord(_targetStorage.ImportedDuplicatesTable.TableName, dbEntry);
                            
                            // update importEntry with the attributes of the stored original
                            if (_supportsCascadeImport || _anchorStrategy == AnchorStrategy.Merge)
                            {
                                // Only attributes absent from the new entry are copied, so values
                                // the new entry already has win.
                                var original = _targetStorage.GetObject(anchor, dbConnection);
                                if (original != null)
                                {
                                    foreach (var originalAttribute in original.Attributes)
                                    {
                                        if (!importEntry.Entry.Attributes.Contains(originalAttribute.Name))
                                        {
                                            importEntry.Entry.Attributes.Add(originalAttribute);
                                        }
                                    }
                                }
                            }
                            
                            // remove entries which are previously in import table
                            dbConnection.DeleteFrom(_targetStorage.ImportTable.TableName,
                                                    new EqualColumnFilter(ImportedDuplicatesTable.ObjectIdColumn,
                                                                          anchor));
                        }
                        else
                        {
                            if (EntryImported != null)
                            {
                                EntryImported.Invoke(this, new ImportedEntriesEventArgs { EntryCount = 1 });
                            }
                        }
                        
                        //very important to transform after we update the importEntry
                        var tableRecord = insertConverter(importEntry);
                        // Reached in both branches, so after the delete above the import table
                        // keeps the latest entry for the anchor, including merged attributes.
                        dbConnection.InsertTableRecord(_targetStorage.ImportTable.TableName, tableRecord);
                        
                        // The inserts and the delete for one entry are committed together; each
                        // entry commits separately.
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Raised only for entries with an anchor not yet in the import table.
        /// </summary>
        public event EventHandler EntryImported;
        /// <summary>
        /// Raised for the copied original of a first duplicate, and only when cascade import is
        /// off.
        /// </summary>
        public event EventHandler EntryImportedWithInfo;
    }

    /// <summary>
    /// Event data for both importer events; the importer always sets EntryCount to 1.
    /// </summary>
    public class ImportedEntriesEventArgs : EventArgs
    {
        public int EntryCount { get; set; }
    }
}
