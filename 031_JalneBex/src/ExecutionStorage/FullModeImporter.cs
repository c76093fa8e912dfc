/*
 * Streams imported entries into an import storage's table in bulk. It also builds the converters
 * that turn an entry, or an entry referenced from a root entry, into a table record.
 * FullModeImporter opens one connection and one bulk inserter per ImportEntries call, using the
 * row converter that ImportedDataConverter builds for the storage's import table.
 */
using JalneBex.Common;
using JalneBex.ConnectorModel;
using JalneBex.QcDbConnection;

namespace JalneBex.ExecutionStorage
{
    internal class FullModeImporter : IImporter
    {
        public FullModeImporter(ImportExecutionStorage targetStorage, IQcDbConnectionProvider connectionProvider)
        {
            this.targetStorage = targetStorage;
            this.connectionProvider = connectionProvider;
        }

        public void ImportEntries(System.Collections.Generic.IEnumerable<ImportEntry> entries)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            using (var inserter = connection.CreateBulkInserter<ImportEntry>(targetStorage.ImportTable, ImportedDataConverter.GetConverter(targetStorage.ImportTable)))
            {
                // Rows are sent in batches of 1000. The timeout is set explicitly to 0 rather than
                // left at the inserter's default.
                inserter.BatchSize = 1000;
                inserter.BulkInsertTimeout = 0;
                inserter.WriteToServer(new InternalAsyncIterator<ImportEntry>(entries));
            }
        }

        private readonly ImportExecutionStorage targetStorage;
        private readonly IQcDbConnectionProvider connectionProvider;
    }

    static class ImportedDataConverter
    {
        public static System.Converter<ImportEntry, QcProjects.Tables.TableRecord> GetConverter(ImportDataTable table)
        {
            // Every converted row is marked as imported in the last run. IsFiltered is written
            // only when true, so unfiltered entries keep whatever value a new TableRecord holds
            // for that column.
            return (forObject) =>
                       {
                           var record = new QcProjects.Tables.TableRecord(table.Columns);
                           record.SetColumnValue(ImportDataTable.ObjectIdColumn, forObject.Entry.ObjectId.AsAnchor());
                           record.SetColumnValue(ImportDataTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(forObject.Entry));
                           record.SetColumnValue(ImportDataTable.IsImportedInLastRunColumn, true);
                           if (forObject.IsFiltered)
                           {
                               record.SetColumnValue(ImportDataTable.IsFilteredColumn, true);
                           }

                           return record;
                       };
        }

        public static System.Converter<SystemEntry, QcProjects.Tables.TableRecord> GetReferencesConverter(ImportedReferencesTable table, SystemEntry rootEntry, string refAttrName)
        {
            // The root anchor is computed once, outside the lambda, and reused for every record
            // this converter produces. The attribute name is captured in the same way.
            var rootEntryId = rootEntry.ObjectId.AsAnchor();
            return (forObject) =>
            {
                var record = new QcProjects.Tables.TableRecord(table.Columns);
                record.SetColumnValue(ImportedReferencesTable.RootObjectIdColumn, rootEntryId);
                record.SetColumnValue(ImportedReferencesTable.ReferenceAttributeNameColumn, refAttrName);
                record.SetColumnValue(ImportedReferencesTable.ObjectIdColumn, forObject.ObjectId.AsAnchor());
                record.SetColumnValue(ImportedReferencesTable.ObjectTypeColumn, forObject.ObjectType);
                record.SetColumnValue(ImportedReferencesTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(forObject));
                return record;
            };
        }
    }
}
