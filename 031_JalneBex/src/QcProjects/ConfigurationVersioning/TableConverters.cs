/*
 * Builds converters between versioning items and table records: the item type is stored by its
 * enum name and the version as a bigint, and reading back parses that name, so a stored name that
 * is not a member of the enum makes Enum.Parse throw.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning
{
    using System;
    using System.Data;

    using JalneBex.QcProjects.Tables;

    internal static class TableConverters
    {
        #region Versioning

        public static Func<VersioningItem, TableRecord> GetVersioningItemToTableRecordConverter(Tables.VersioningItemsTable table)
        {
            return entry =>
            {
                var retVal = new TableRecord(table.Columns);

                retVal.SetColumnValue(Tables.VersioningItemsTable.NameColumn, entry.ItemType.ToString());
                retVal.SetColumnValue(Tables.VersioningItemsTable.VersionColumn, entry.Version);

                return retVal;
            };
        }

        public static Func<IDataRecord, VersioningItem> GetTableRecordToVersioningItemConverter()
        {
            return record => new VersioningItem((VersioningItemType)Enum.Parse(typeof(VersioningItemType), (string)record[Tables.VersioningItemsTable.NameColumn.Name]), (long)record[Tables.VersioningItemsTable.VersionColumn.Name]);
        }

        #endregion
    }
}
