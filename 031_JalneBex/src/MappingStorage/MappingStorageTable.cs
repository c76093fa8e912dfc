/*
 * Defines the SQL table that stores mappings between two linked connections. Each connection pair
 * gets its own table, named from the pair id. The table has one anchor column per connection, each
 * with an index, plus shared type-pair and mapping-type columns. GetAnchorColumn maps a connection
 * id back to its anchor column by scanning the table's columns.
 */
using System;
using System.Data;

using JalneBex.QcProjects.Tables;

namespace JalneBex.MappingStorage
{
    internal class MappingStorageTable: StorageTable
    {
        /// <summary>
        /// Guid "N" format gives 32 hex digits with no hyphens, so the table name is
        /// "mappingStorage_" followed by that string.
        /// </summary>
        public MappingStorageTable(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id)
            : base("mappingStorage_" + linkedConnectionsPairId.ToString("N"))
        {
            var column1 = new AnchorColumn(connection1Id);
            var column2 = new AnchorColumn(connection2Id);
            Columns.AddColumn(column1);
            Columns.AddColumn(column2);
            Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            Columns.AddColumn(MappingTypeColumn);

            // Index names come from column names, e.g. "anchor_" plus 32 hex digits plus "_Idx".
            Indexes.Add(new TableIndex(column1.Name + "_Idx", column1));
            Indexes.Add(new TableIndex(column2.Name + "_Idx", column2));
        }

        /// <summary>
        /// Returns the first anchor column whose ConnectionId matches. Non-anchor columns are
        /// skipped, and an id belonging to neither connection throws.
        /// </summary>
        public AnchorColumn GetAnchorColumn(Guid connectionId)
        {
            foreach (TableColumn tableColumn in Columns)
            {
                var column = tableColumn as AnchorColumn;
                if (column != null && column.ConnectionId == connectionId)
                {
                    return column;
                }
            }
            throw new InvalidOperationException("Invalid connectionId: " + connectionId.ToString("N"));
        }

        /// <summary>
        /// This column is static, so every mapping table instance adds this same column object.
        /// </summary>
        public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn("linkedObjectTypesPairId", 
            "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        public static readonly TableColumn MappingTypeColumn = new TableColumn("mappingType",
            "tinyint not null", SqlDbType.TinyInt);
    }

    internal class AnchorColumn : TableColumn
    {
        public readonly Guid ConnectionId;

        public AnchorColumn(Guid connectionId) : 
            base(ColumnName(connectionId), "uniqueidentifier not null", SqlDbType.UniqueIdentifier)
        {
            ConnectionId = connectionId;
        }

        private static string ColumnName(Guid connectionId)
        {
            return "anchor_" + connectionId.ToString("N");
        }

    }
}
