/*
 * Stores and loads one schedule per workflow in the workflowScheduleConfigurations table, keyed by
 * workflow id alone. Each call opens its own connection, writes a TableRecord or applies column
 * filters, and maps rows back through CreateScheduleConfiguration, with the timetable carried as
 * XML through TimetableSerializer. A null scheduleState means inactive, so saving gives the column
 * a value only for active schedules. Saves and workflow deletions raise VersionChanged.
 */
using System;
using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.ConfigurationVersioning;
using JalneBex.QcProjects.Tables;
using JalneBex.Scheduling;

namespace JalneBex.ConfigurationManagers
{
    internal class WorkflowScheduleConfigManager:IWorkflowScheduleConfigManager, IVersioningItem
    {
        public WorkflowScheduleConfigManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        #region public members

        /// <summary>
        /// Gives null when the workflow has no schedule row; because workflowId is the primary key,
        /// at most one row can match.
        /// </summary>
        public WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                return connection.Select(workflowsScheduleTable.TableName, new EqualColumnFilter(WorkflowsScheduleTable.WorkflowIdColumn, workflowId))
                    .Select(CreateScheduleConfiguration)
                    .FirstOrDefault();
            }
        }

        public void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig)
        {
            var record = new TableRecord(workflowsScheduleTable.Columns);

            record.SetColumnValue(WorkflowsScheduleTable.WorkflowIdColumn, scheduleConfig.WorkflowId);
            // Stored as XML, and loading reads its scheduleType attribute to choose the timetable
            // class, so writing and reading must both use TimetableSerializer.
            record.SetColumnValue(WorkflowsScheduleTable.ScheduleConfigColumn, TimetableSerializer.GetXmlRepresentation(scheduleConfig.Settings.Timetable));

            // Null value in the database means the schedule is deactivated
            if( scheduleConfig.Settings.IsActive)
            {
                record.SetColumnValue(WorkflowsScheduleTable.ScheduleStateColumn, true);
            }

            record.SetColumnValue(WorkflowsScheduleTable.RunOnServiceColumn, scheduleConfig.Settings.ServiceIdToRun);

            using (var connection = connectionProvider.CreateDbConnection())
            {
                // Keyed by workflow id alone, matching the table's primary key.
                connection.UpdateOrInsertTableRecord(
                        workflowsScheduleTable.TableName,
                        record,
                        WorkflowsScheduleTable.WorkflowIdColumn
                    );
            }

            // Not raised if the write throws.
            RaiseVersionChanged();

        }

        public WorkflowScheduleConfiguration[] GetAllWorkflowSchedules()
        {
            return GetWorkflowSchedules(EmptyArray<ColumnFilter>.Instance);
        }

        /// <summary>
        /// Keeps only rows with a non-null state and runOnService equal to forServiceId.
        /// </summary>
        public WorkflowScheduleConfiguration[] GetActiveWorkflowSchedules(Guid forServiceId)
        {
            var filter = new ColumnFilter[]
                {
                    // isActive = NOT IS_NULL(scheduleState)
                    new IsNotNullColumnFilter(WorkflowsScheduleTable.ScheduleStateColumn),
                    // AND runOnServiceId=<param id>
                    new EqualColumnFilter(WorkflowsScheduleTable.RunOnServiceColumn, forServiceId)
                };
            return GetWorkflowSchedules(filter);
        }

        public event Action VersionChanged;

        #endregion

        #region internal members

        /// <summary>
        /// Nothing is deleted here, because the cascade foreign key removes the schedule row with
        /// its workflow, so only listeners are told.
        /// </summary>
        internal void OnWorkflowDeleted(Guid workflowId)
        {
            RaiseVersionChanged();
        }

        #endregion

        #region private member

        private WorkflowScheduleConfiguration[] GetWorkflowSchedules(ColumnFilter[] filter)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                var schedules = connection.Select(workflowsScheduleTable.TableName, filter);

                // ToArray runs inside the using block so rows are mapped before the connection is
                // disposed.
                return schedules
                    .Select(CreateScheduleConfiguration)
                    .ToArray();
            }
        }

        /// <summary>
        /// A stored false bit still counts as active, since only null versus non-null is checked.
        /// The Guid casts rely on the not null columns.
        /// </summary>
        private static WorkflowScheduleConfiguration CreateScheduleConfiguration(IDataRecord record)
        {
            var workflowId = (Guid)record[WorkflowsScheduleTable.WorkflowIdColumn.Name];

            var settings = new ScheduleSettings();

            // Null value in the database means the schedule is deactivated
            if( record[WorkflowsScheduleTable.ScheduleStateColumn.Name] != DBNull.Value)
            {
                settings.IsActive = true;
            }

            settings.ServiceIdToRun = (Guid)record[WorkflowsScheduleTable.RunOnServiceColumn.Name];
            settings.Timetable = TimetableSerializer.CreateFromXmlString((string)record[WorkflowsScheduleTable.ScheduleConfigColumn.Name]);
            var config = new WorkflowScheduleConfiguration(workflowId, settings);
            return config;
        }

        private void RaiseVersionChanged()
        {
            if( VersionChanged != null) VersionChanged();
        }

        #endregion

        #region private fields

        /// <summary>
        /// Built from WorkflowConfigManager's workflows table, whose name the foreign key uses.
        /// </summary>
        private static readonly WorkflowsScheduleTable workflowsScheduleTable = new WorkflowsScheduleTable(WorkflowConfigManager.workflowsTable);

        private readonly IQcDbConnectionProvider connectionProvider;
        
        #endregion
    }
}
