/*
 * Describes the mappingScheduleConfigurations table, which holds the ids of a connections pair and
 * an object types pair, the timetable XML, a nullable state bit and the service id to run on. Both
 * ids are not null uniqueidentifiers, and the foreign key deletes schedule rows in cascade when
 * their linked connections pair row is deleted.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
    internal class MappingScheduleTable:StorageTable
    {
        /// <summary>
        /// Only the table name is taken from the argument, while the referenced key column is the
        /// static LinkedConnectionsPairsTable.IdColumn.
        /// </summary>
        public MappingScheduleTable(LinkedConnectionsPairsTable linkedConnectionsPairsTable) 
            : base("mappingScheduleConfigurations")
        {
            Columns.AddColumn(LinkedConnectionsPairIdColumn);
            Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            Columns.AddColumn(ScheduleConfigColumn);
            Columns.AddColumn(ScheduleStateColumn);
            Columns.AddColumn(RunOnServiceColumn);

            ForeignKeys
                .Add(new TableForeignKey(
                    LinkedConnectionsPairIdColumn, 
                    linkedConnectionsPairsTable.TableName, 
                    LinkedConnectionsPairsTable.IdColumn, 
                    OnDeleteActions.CascadeDelete));
        }

        #region table columns

        public static readonly TableColumn LinkedConnectionsPairIdColumn =
            new TableColumn(@"linkedConnectionsPairId", @"uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        public static readonly TableColumn LinkedObjectTypesPairIdColumn =
            new TableColumn(@"linkedObjectTypesPairId", @"uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        public static readonly TableColumn ScheduleConfigColumn =
            new TableColumn(@"scheduleConfig", @"xml not null", SqlDbType.Xml);

        /// <summary>
        /// The only nullable column: the managers read null as inactive and any value as active.
        /// </summary>
        public static readonly TableColumn ScheduleStateColumn =
            new TableColumn(@"scheduleState", @"bit", SqlDbType.Bit);

       public static readonly TableColumn RunOnServiceColumn =
            new TableColumn(@"runOnService", @"uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        #endregion
    }
}
