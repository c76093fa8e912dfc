/*
 * Writes imported entries into the execution storage one entry at a time. For each entry it
 * removes the rows in the references and loaded-references tables that are keyed by the entry's
 * anchor. It then inserts or updates the entry's converted row in the import table, keyed by
 * object id. Each entry runs in its own transaction on one connection that stays open for the
 * whole call, and EntryImported is raised once per entry with a count of 1 before that transaction
 * commits.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.ExecutionStorage;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

namespace Torritix.QuickConnect.ExecutionStorage
{
  /// <summary>
  /// Imports UC data into the execution storage in delta mode.
  /// </summary>
  internal class DeltaModeImporter : IImporter
  {

    private readonly ImportExecutionStorage targetStorage;
    private readonly IQcDbConnectionProvider connectionProvider;

    public DeltaModeImporter(ImportExecutionStorage targetStorage, IQcDbConnectionProvider connectionProvider)
    {
      this.targetStorage = targetStorage;
      this.connectionProvider = connectionProvider;
    }

    #region IImporter Members

    public event EventHandler EntryImported;

    public event EventHandler EntryImportedWithInfo;

    public Torritix.QuickConnect.ConnectorSpace.ImportedDataContext ImportedDataContext
    {
      get { return targetStorage.ContextForImport; }
    }

    /// <exception cref="ExecutionStorageException">Import failed.</exception>
    public void ImportEntries(IEnumerable<ImportEntry> entries)
    {
      // The converter is built once from the import table and the unique id attributes, and it is
      // reused for every entry.
      var converter = ImportedDataConverter.GetConverter(targetStorage.ImportTable, targetStorage.UniqueIdAttributes);
      using (var conn = connectionProvider.CreateDbConnection())
      {
        foreach (var entry in entries)
        {
          using (var transaction = conn.BeginTransaction())
          {
            // The anchor comes from the entry's unique id attributes and is the value both deletes
            // filter on.
            var anchor = AnchorBuilder.CreateAnchor(entry.Entry, targetStorage.UniqueIdAttributes);
            var referenceFilter = new EqualColumnFilter(ImportedReferencesTable.RootObjectIdColumn, anchor);
            conn.DeleteFrom(targetStorage.ReferencesTable.TableName, referenceFilter);

            var loadedReferencesTableFilter = new EqualColumnFilter(LoadedReferencesTable.ObjectIdColumn, anchor);
            conn.DeleteFrom(targetStorage.LoadedReferencesTable.TableName, loadedReferencesTableFilter);

            var record = converter(entry);
            conn.UpdateOrInsertTableRecord(targetStorage.ImportTable.TableName, record, ImportDataTable.ObjectIdColumn);

            if (EntryImported != null)
            {
              EntryImported(this, new Torritix.QuickConnect.QcProjects.ExecutionStorage.ImportExecutionStorage.ImportedEntriesEventArgs { EntryCount = 1 });
            }

            // Commit is the last step. If a delete, the upsert or an EntryImported handler throws,
            // this entry's transaction is not committed here and the remaining entries are not
            // processed.
            transaction.Commit();
          }
        }
      }
    }

    #endregion
  }
}
