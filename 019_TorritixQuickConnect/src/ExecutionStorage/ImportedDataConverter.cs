/*
 * Builds Converter delegates that turn entries into table records for the import, references and
 * duplicates tables. Each delegate captures its table's columns and the unique id attributes. For
 * each entry it computes the row's object id with AnchorBuilder and stores the entry itself as
 * XML. A bulk inserter can therefore call it once per entry.
 */
using System;
using Torritix.QuickConnect.QcProjects.ExecutionStorage;
using Torritix.QuickConnect.QcProjects.ExecutionStorage.Tables;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ExecutionStorage
{
    internal static class ImportedDataConverter
    {
        public static Converter<ImportEntry, TableRecord> GetConverter(ImportDataTable table, QcAttributeNameCollection uniqueIdAttributes)
        {
            return delegate(ImportEntry forObject)
            {
                TableRecord record = new TableRecord(table.Columns);
                record.SetColumnValue(ImportDataTable.ObjectIdColumn, AnchorBuilder.CreateAnchor(forObject.Entry, uniqueIdAttributes));
                record.SetColumnValue(ImportDataTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(forObject.Entry));
                // Every imported row is marked as imported in the last run. IsFiltered is set only
                // for filtered entries; otherwise it keeps whatever value TableRecord starts with.
                record.SetColumnValue(ImportDataTable.IsImportedInLastRunColumn, true);
                if (forObject.IsFiltered) record.SetColumnValue(ImportDataTable.IsFilteredColumn, true);
                return record;
            };
        }

        #region Temporary Facility
        public static Converter<SystemEntry, TableRecord> GetReferencesConverter(ImportedReferencesTable table, SystemEntry rootEntry, string refAttrName, QcAttributeNameCollection uniqueIdAttributes)
        {
            // Computed once, outside the delegate, so every reference row this converter builds
            // carries the same root id.
            Guid rootEntryId = AnchorBuilder.CreateAnchor(rootEntry, uniqueIdAttributes);

            return delegate(SystemEntry forObject)
            {
                TableRecord record = new TableRecord(table.Columns);
                record.SetColumnValue(ImportedReferencesTable.RootObjectIdColumn, rootEntryId);
                // The attribute name and root id together tie each referenced object back to the
                // entry and attribute it came from.
                record.SetColumnValue(ImportedReferencesTable.ReferenceAttributeNameColumn, refAttrName);
                record.SetColumnValue(ImportedReferencesTable.ObjectIdColumn, AnchorBuilder.CreateAnchor(forObject, uniqueIdAttributes));
                record.SetColumnValue(ImportedReferencesTable.ObjectTypeColumn, forObject.ObjectType);
                record.SetColumnValue(ImportedReferencesTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(forObject));
                return record;
            };
        }

        /// <summary>
        /// Duplicate rows hold only the object id and the XML, without the flags written to the
        /// import table.
        /// </summary>
        public static Converter<SystemEntry, TableRecord> GetConverter(ImportedDuplicatesTable table, QcAttributeNameCollection uniqueIdAttributes)
        {
            return delegate(SystemEntry forObject)
            {
                TableRecord record = new TableRecord(table.Columns);
                record.SetColumnValue(ImportedDuplicatesTable.ObjectIdColumn, AnchorBuilder.CreateAnchor(forObject, uniqueIdAttributes));
                record.SetColumnValue(ImportedDuplicatesTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(forObject));
                return record;
            };
        }
        #endregion
    }
}
