/*
 * Converts versioning items to and from table rows. The item type is stored as its enum name and
 * parsed back with Enum.Parse, so renaming an enum member makes existing rows unreadable.
 */
using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning.Tables;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    internal static class TableConverters
    {
        public static Func<VersioningItem, TableRecord> GetVersioningItemToTableRecordConverter(VersioningItemsTable table)
        {
            return entry =>
            {
                var record = new TableRecord(table.Columns);
                record.SetColumnValue(VersioningItemsTable.NameColumn, entry.ItemType.ToString());
                record.SetColumnValue(VersioningItemsTable.VersionColumn, entry.Version);
                return record;
            };
        }

        public static Func<IDataRecord, VersioningItem> GetTableRecordToVersioningItemConverter()
        {
            return record =>
           {
               return new VersioningItem(
                    (VersioningItemType)Enum.Parse(typeof(VersioningItemType), (string)record[VersioningItemsTable.NameColumn.Name]),
                    (long)record[VersioningItemsTable.VersionColumn.Name]);
           };
        }
    }
}
