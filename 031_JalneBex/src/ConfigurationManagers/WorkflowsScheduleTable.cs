/*
 * Describes the workflowScheduleConfigurations table, keyed by workflow id, with the timetable
 * XML, a nullable state bit and the service id to run on. Its foreign key removes a workflow's
 * schedule row in cascade when the workflow row is deleted.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
    internal class WorkflowsScheduleTable:StorageTable
    {
        public WorkflowsScheduleTable(WorkflowsTable workflowsTable)
            :  base("workflowScheduleConfigurations")
        {
            Columns.AddColumn(WorkflowIdColumn);
            Columns.AddColumn(ScheduleConfigColumn);
            Columns.AddColumn(ScheduleStateColumn);
            Columns.AddColumn(RunOnServiceColumn);

            ForeignKeys
                .Add(new TableForeignKey(
                    WorkflowIdColumn, 
                    workflowsTable.TableName, 
                    WorkflowsTable.IdColumn,
                    OnDeleteActions.CascadeDelete));
        }

        #region table columns

        /// <summary>
        /// As the primary key it allows at most one schedule row per workflow, and the manager
        /// saves with this column as its only update key.
        /// </summary>
        public static readonly TableColumn WorkflowIdColumn =
            new TableColumn(@"workflowId", @"uniqueidentifier primary key", SqlDbType.UniqueIdentifier);

        public static readonly TableColumn ScheduleConfigColumn =
            new TableColumn(@"scheduleConfig", @"xml not null", SqlDbType.Xml);

        public static readonly TableColumn ScheduleStateColumn =
            new TableColumn(@"scheduleState", @"bit", SqlDbType.Bit);

       public static readonly TableColumn RunOnServiceColumn =
            new TableColumn(@"runOnService", @"uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        #endregion
    }
}
