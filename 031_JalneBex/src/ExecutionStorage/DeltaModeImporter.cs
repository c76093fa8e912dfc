/*
 * Writes imported entries into an execution storage one entry at a time. For each entry it deletes
 * the reference rows whose root object id matches the entry's object, then writes the entry's
 * converted record into the import table. Each entry gets its own transaction, and all entries
 * share one connection.
 */
using System;
using System.Collections.Generic;
using JalneBex.QcProjects.Tables;
using JalneBex.QcDbConnection;

namespace JalneBex.ExecutionStorage
{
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

        public void ImportEntries(IEnumerable<ImportEntry> entries)
        {
            // The converter is built once for the import table and reused for every entry.
            Converter<ImportEntry, TableRecord> entryConverter = ImportedDataConverter.GetConverter(targetStorage.ImportTable);

            using (IQcDbConnection connection = connectionProvider.CreateDbConnection())
            {
                foreach (ImportEntry entry in entries)
                {
                    // Because each entry has its own transaction, entries committed before a
                    // failing one stay written.
                    using (IQcDbTransaction transaction = connection.BeginTransaction())
                    {
                        EqualColumnFilter columnFilter = new EqualColumnFilter(ImportedReferencesTable.RootObjectIdColumn, entry.Entry.ObjectId.AsAnchor());

                        connection.DeleteFrom(targetStorage.ReferencesTable.TableName, columnFilter);

                        TableRecord record = entryConverter(entry);

                        connection.UpdateOrInsertTableRecord(targetStorage.ImportTable.TableName, record, ImportDataTable.ObjectIdColumn);

                        transaction.Commit();
                    }
                }
            }
        }

        #endregion
    }
}
