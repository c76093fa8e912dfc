/*
 * Stores one schedule per workflow in the workflowScheduleConfigurations table and hands it back
 * as WorkflowScheduleConfiguration objects. SaveWorkflowSchedule serializes the timetable to XML,
 * upserts the row keyed by workflow id and then raises VersionChanged. All read paths go through
 * CreateScheduleConfiguration, which turns each database row back into settings. Active state is
 * stored as presence rather than value: a non-null scheduleState means active, and
 * GetActiveWorkflowSchedules filters on exactly that. Each call opens and disposes its own
 * connection, so the class keeps no state besides the provider and the static table definition.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ConfigurationManagers
{
    /// <summary>
    /// Schema for the schedule table; its foreign key ties each row to a row in the workflows
    /// table.
    /// </summary>
    internal class WorkflowsScheduleTable : StorageTable
    {
        /// <summary>
        /// Being the primary key, the workflow id allows at most one schedule row per workflow,
        /// which is what lets SaveWorkflowSchedule upsert on it.
        /// </summary>
        public static readonly TableColumn WorkflowIdColumn = new TableColumn("workflowId", "uniqueidentifier primary key",
                                                                               SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ScheduleConfigColumn = new TableColumn("scheduleConfig", "xml not null", 
                                                                                  SqlDbType.Xml);
        /// <summary>
        /// Declared without "not null", because null here is how an inactive schedule is
        /// represented.
        /// </summary>
        public static readonly TableColumn ScheduleStateColumn = new TableColumn("scheduleState", "bit", 
                                                                                 SqlDbType.Bit);
        public static readonly TableColumn RunOnServiceColumn = new TableColumn("runOnService", "uniqueidentifier not null", 
                                                                                SqlDbType.UniqueIdentifier);

        public WorkflowsScheduleTable(WorkflowsTable workflowsTable)
            : base("workflowScheduleConfigurations")
        {
            Columns.AddColumn(WorkflowIdColumn);
            Columns.AddColumn(ScheduleConfigColumn);
            Columns.AddColumn(ScheduleStateColumn);
            Columns.AddColumn(RunOnServiceColumn);
            
            // With cascade delete, removing a workflow row also removes its schedule row, so the
            // manager never deletes schedules itself.
            ForeignKeys.Add(new TableForeignKey(WorkflowIdColumn, 
                                                workflowsTable.TableName,
                                                WorkflowsTable.IdColumn,
                                                OnDeleteActions.CascadeDelete));
        }
    }

    public class WorkflowScheduleConfigManager : IWorkflowScheduleConfigManager, IVersioningItem
    {
        /// <summary>
        /// Shared by all instances and built from WorkflowConfigManager.workflowsTable, whose table
        /// name becomes the foreign key target.
        /// </summary>
        private static readonly WorkflowsScheduleTable workflowsScheduleTable = new WorkflowsScheduleTable(WorkflowConfigManager.workflowsTable);

        private readonly IQcDbConnectionProvider connectionProvider;

        public WorkflowScheduleConfigManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Returns null when the workflow has no schedule row, because FirstOrDefault finds
        /// nothing.
        /// </summary>
        public WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId)
        {
            using (var conn = connectionProvider.CreateDbConnection())
            {
                // The query is enumerated inside the using block, so the result exists before the
                // connection is disposed.
                return conn
                    .Select(workflowsScheduleTable.TableName, new EqualColumnFilter(WorkflowsScheduleTable.WorkflowIdColumn, workflowId))
                    .Select(CreateScheduleConfiguration)
                    .FirstOrDefault();
            }
        }

        public void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig)
        {
            var record = new TableRecord(workflowsScheduleTable.Columns);
            record.SetColumnValue(WorkflowsScheduleTable.WorkflowIdColumn, scheduleConfig.WorkflowId);
            record.SetColumnValue(WorkflowsScheduleTable.ScheduleConfigColumn, TimetableSerializer.GetXmlRepresentation(scheduleConfig.Settings.Timetable));
            // Only an active schedule writes a value; for an inactive one the column is left
            // unset, so it does not look active when read back.
            if (scheduleConfig.Settings.IsActive)
            {
                record.SetColumnValue(WorkflowsScheduleTable.ScheduleStateColumn, true);
            }

            record.SetColumnValue(WorkflowsScheduleTable.RunOnServiceColumn, scheduleConfig.Settings.ServiceIdToRun);

            using(var conn = connectionProvider.CreateDbConnection())
            {
                // Updates the row whose workflowId matches, otherwise inserts it.
                conn.UpdateOrInsertTableRecord(workflowsScheduleTable.TableName, 
                                               record, 
                                               WorkflowsScheduleTable.WorkflowIdColumn);
            }
            // Raised only after the write completes, so listeners that reload see the new data.
            RaiseVersionChanged();
        }

        public WorkflowScheduleConfiguration[] GetAllWorkflowSchedules()
        {
            // An empty filter array selects every row.
            return GetWorkflowSchedules(EmptyArray<ColumnFilter>.Instance);
        }
        public WorkflowScheduleConfiguration[] GetActiveWorkflowSchedules(Guid forServiceId)
        {
            // "Active" means a non-null scheduleState, the same test CreateScheduleConfiguration
            // uses when reading.
            var filter = new ColumnFilter[]
                             {
                                 new IsNotNullColumnFilter(WorkflowsScheduleTable.ScheduleStateColumn),
                                 new EqualColumnFilter(WorkflowsScheduleTable.RunOnServiceColumn, forServiceId),
                             };

            return GetWorkflowSchedules(filter);
        }

        public event Action VersionChanged;

        /// <summary>
        /// The workflow id is not used, since cascade delete has already removed the row; only the
        /// version change is signalled.
        /// </summary>
        internal void OnWorkflowDeleted(Guid workflowId)
        {
            RaiseVersionChanged();
        }
        
        private WorkflowScheduleConfiguration[] GetWorkflowSchedules(ColumnFilter[] filter)
        {
            using (var conn = connectionProvider.CreateDbConnection())
            {
                return conn.Select(workflowsScheduleTable.TableName, filter)
                    .Select(CreateScheduleConfiguration)
                    .ToArray();
            }
        }
        /// <summary>
        /// Any non-DBNull scheduleState, even a stored false, yields IsActive = true; the XML
        /// column is read as a string and parsed back into a timetable.
        /// </summary>
        private static WorkflowScheduleConfiguration CreateScheduleConfiguration(System.Data.IDataRecord record)
        {
            var workflowId = (Guid)record[WorkflowsScheduleTable.WorkflowIdColumn.Name];
            var settings = new ScheduleSettings();

            if (record[WorkflowsScheduleTable.ScheduleStateColumn.Name] != DBNull.Value)
            {
                settings.IsActive = true;
            }
            settings.ServiceIdToRun = (Guid)record[WorkflowsScheduleTable.RunOnServiceColumn.Name];
            settings.Timetable = TimetableSerializer.CreateFromXmlString((string)record[WorkflowsScheduleTable.ScheduleConfigColumn.Name]);

            return new WorkflowScheduleConfiguration(workflowId, settings);
        }

        private void RaiseVersionChanged()
        {
            // Copying to a local keeps a concurrent unsubscribe between the null check and the
            // call from leaving a null handler.
            var handler = VersionChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
