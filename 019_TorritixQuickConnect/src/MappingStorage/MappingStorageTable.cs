/*
 * Describes one mapping table per linked connections pair, named after the pair's id. Each table
 * holds an identity id, one indexed anchor column for each of the two connections, the linked
 * object types pair id and a mapping type. GetAnchorColumn then finds which of the two anchor
 * columns belongs to a given connection.
 */
using System;
using System.Data;
using Torritix.QuickConnect.QcProjects.DbConfiguration.Tables;
using Torritix.QuickConnect.QcProjects.Exceptions;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.MappingStorage
{
   internal class MappingStorageTable : StorageTable
   {
      public static readonly TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, true);
      public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn("linkedObjectTypesPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
      public static readonly TableColumn MappingTypeColumn = new TableColumn("mappingType", "tinyint not null", SqlDbType.TinyInt);

      /// <summary>
      /// The "N" format gives the pair id as 32 hex digits with no hyphens or braces, so each pair
      /// gets its own table name with only letters, digits and one underscore.
      /// </summary>
      public MappingStorageTable(Guid linkedConnectionsPairId, Guid connection1Id, Guid connection2Id) : base("mappingStorage_" + linkedConnectionsPairId.ToString("N"))
      {
         AnchorColumn anchorColumn1 = new AnchorColumn(connection1Id);
         AnchorColumn anchorColumn2 = new AnchorColumn(connection2Id);
         Columns.AddColumn(IdColumn);
         Columns.AddColumn(anchorColumn1);
         Columns.AddColumn(anchorColumn2);
         Columns.AddColumn(LinkedObjectTypesPairIdColumn);
         Columns.AddColumn(MappingTypeColumn);
         // Each anchor column gets its own index, named from that column's name plus "_Idx", so
         // lookups by either connection's side can use an index.
         Indexes.Add(new TableIndex(anchorColumn1.Name + "_Idx", anchorColumn1));
         Indexes.Add(new TableIndex(anchorColumn2.Name + "_Idx", anchorColumn2));
      }

      /// <summary>
      /// Scans the columns in the order they were added. If both constructor ids were equal, the
      /// first anchor column always wins.
      /// </summary>
      public AnchorColumn GetAnchorColumn(Guid connectionId)
      {
         foreach (var column in Columns)
         {
            AnchorColumn anchorColumn = column as AnchorColumn;
            if (anchorColumn != null && anchorColumn.ConnectionId == connectionId)
               return anchorColumn;
         }
         // Reached only when connectionId is neither of the two ids given to the constructor.
         throw new InvalidOperationException(string.Format("Invalid connectionId: {0}", connectionId.ToString("N")));
      }
   }
}
