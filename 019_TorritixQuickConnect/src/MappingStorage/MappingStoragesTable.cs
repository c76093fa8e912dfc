/*
 * Defines the mappingStorages registry table: one row per linked connections pair, keyed by that
 * pair's id, with the ids of the two linked connections. The second argument of each column is its
 * SQL type definition. The static column objects are reused by MappingStorageManager for filters,
 * records and reads by column name.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;


namespace Torritix.QuickConnect.MappingStorage
{
    internal class MappingStoragesTable : StorageTable
    {
        #region Definition Methods

        public MappingStoragesTable()
            : base("mappingStorages")
        {
            Columns.AddColumn(LinkedConnectionsPairIdColumn);
            Columns.AddColumn(Connection1IdColumn);
            Columns.AddColumn(Connection2IdColumn);
        }

        #endregion


        #region Fields

        #region The Columns

        public static readonly TableColumn LinkedConnectionsPairIdColumn = new TableColumn("linkedConnectionsPairId", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection1IdColumn = new TableColumn("connection1Id", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection2IdColumn = new TableColumn("connection2Id", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        #endregion

        #endregion
    }
}
