/*
 * Reads and writes Workflow52 records in the workflows table, where each row holds an Id and the
 * whole workflow serialized as XML in the config column. Each method opens its own connection and
 * disposes it before returning. Reads turn every selected row back into a Workflow52 through
 * CreateWorkflow. Deleting also notifies the schedule manager, after the connection is closed.
 */
using System;
using System.Linq;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.QcDbConnection;

namespace Torritix.QuickConnect.Migration.DBManagers {
    internal class WorkflowConfigManager52 {
        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly WorkflowScheduleConfigManager scheduleManager;

        /// <summary>
        /// Static table definition shared by all instances; it supplies the table name and column
        /// list used in every query.
        /// </summary>
        internal static readonly WorkflowsTable workflowsTable = new WorkflowsTable();

        public WorkflowConfigManager52(IQcDbConnectionProvider connectionProvider, WorkflowScheduleConfigManager scheduleManager)
        {
            this.connectionProvider = connectionProvider;
            this.scheduleManager = scheduleManager;
        }

        public void DeleteWorkflow(Guid id)
        {
            using (var db = connectionProvider.CreateDbConnection()) {
                db.DeleteFrom(
                    workflowsTable.TableName,
                    new EqualColumnFilter(WorkflowsTable.IdColumn, id));
            }
            scheduleManager.OnWorkflowDeleted(id);
        }

        public Workflow52[] EnumerateWorkflows()
        {
            using (var db = connectionProvider.CreateDbConnection()) {
                // ToArray runs inside the using block, so every row is read and deserialized while
                // the connection is still open; LINQ's Select alone would defer that work until
                // after disposal.
                Workflow52[] workflows = db.Select(
                    workflowsTable.TableName, WorkflowsTable.WorkflowConfigColumn
                    ).Select(CreateWorkflow).ToArray();

                return workflows;
            }
        }

        /// <summary>
        /// Returns null when no row has the id, since FirstOrDefault yields the default for a
        /// reference type.
        /// </summary>
        public Workflow52 GetWorkflowById(Guid id)
        {
            using (var db = connectionProvider.CreateDbConnection()) {
                Workflow52 workflow = db.Select(
                    workflowsTable.TableName,
                    WorkflowsTable.WorkflowConfigColumn,
                    new EqualColumnFilter(WorkflowsTable.IdColumn, id)
                    ).Select(CreateWorkflow).FirstOrDefault();

                return workflow;
            }
        }

        public Workflow52[] GetWorkflowsByNameFilter(string nameFilter)
        {
            using (var db = connectionProvider.CreateDbConnection()) {
                // The name filter is set on the XML config column; no separate name column is
                // used.
                Workflow52[] workflows = db.Select(
                    workflowsTable.TableName, WorkflowsTable.WorkflowConfigColumn,
                    new WorkflowNameColumnFilter(WorkflowsTable.WorkflowConfigColumn, nameFilter, false)
                    ).Select(CreateWorkflow).ToArray();

                return workflows;
            }
        }

        public void SaveWorkflow(Workflow52 workflow)
        {
            // Only the id and XML are set, with IdColumn passed as the key for
            // UpdateOrInsertTableRecord.
            var record = new TableRecord(workflowsTable.Columns);
            record.SetColumnValue(WorkflowsTable.IdColumn, workflow.Id);
            record.SetColumnValue(WorkflowsTable.WorkflowConfigColumn, workflow.XmlRepresentation);
            using (var db = connectionProvider.CreateDbConnection()) {
                db.UpdateOrInsertTableRecord(
                    workflowsTable.TableName,
                    record, WorkflowsTable.IdColumn);
            }
        }

        private static Workflow52 CreateWorkflow(IDataRecord record)
        {
            // Cast or deserialization exceptions are not caught here and surface from the
            // enumerating call.
            var workflowConfig = (string)record[WorkflowsTable.WorkflowConfigColumn.Name];
            return XmlTools.CreateFromXmlString<Workflow52>(workflowConfig);
        }
    }
}
