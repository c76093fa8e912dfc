/*
 * Stores Workflow configurations as XML text in WorkflowsTable, keyed by Id, and opens a new
 * connection per call. Rows are turned back into objects through CreateWorkflow. Workflows can be
 * fetched all at once, by id, or through a name filter applied to the config column. Save and
 * delete raise the VersionChanged event after their connection is closed. Delete first tells the
 * schedule manager through OnWorkflowDeleted. Save uses no transaction and makes no
 * schedule-manager call.
 */
using System;
using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;
using JalneBex.QcProjects.ConfigurationVersioning;

namespace JalneBex.ConfigurationManagers
{
    internal class WorkflowConfigManager : IWorkflowConfigManager, IVersioningItem
    {
        /// <summary>
        /// Static, so every instance shares one table description, with its name and column list.
        /// </summary>
        internal static readonly WorkflowsTable workflowsTable = new WorkflowsTable();
		        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly WorkflowScheduleConfigManager scheduleManager;

        public WorkflowConfigManager(IQcDbConnectionProvider connectionProvider,
                                     WorkflowScheduleConfigManager scheduleManager)
        {
            this.connectionProvider = connectionProvider;
            this.scheduleManager = scheduleManager;
        }

        public void DeleteWorkflow(Guid id)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                connection.DeleteFrom(workflowsTable.TableName, new EqualColumnFilter(WorkflowsTable.IdColumn, id));
            }
            // The schedule manager is notified before VersionChanged subscribers run. Both steps
            // are skipped if DeleteFrom throws.
            scheduleManager.OnWorkflowDeleted(id);
            RaiseVersionChanged();
        }

        public Workflow[] EnumerateWorkflows()
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                var xmls = connection.Select(workflowsTable.TableName, WorkflowsTable.WorkflowConfigColumn);
                var cfg = xmls.Select(CreateWorkflow).ToArray();

                return cfg;
            }
        }

        public Workflow GetWorkflowById(Guid id)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                // Returns null, the default for a reference type, when no row matches the id.
                var qcWorkflow =
                    connection.Select(workflowsTable.TableName,
                                      WorkflowsTable.WorkflowConfigColumn,
                                      new EqualColumnFilter(WorkflowsTable.IdColumn, id)).Select(CreateWorkflow).
                        FirstOrDefault();

                return qcWorkflow;
            }
        }

        public Workflow[] GetWorkflowsByNameFilter(string nameFilter)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                // The name filter is applied to the XML config column itself. How names are
                // matched is decided by WorkflowNameColumnFilter.
                var xmls = connection.Select(workflowsTable.TableName,
                                             WorkflowsTable.WorkflowConfigColumn,
                                             new WorkflowNameColumnFilter(WorkflowsTable.WorkflowConfigColumn, nameFilter));

                var cfg = xmls.Select(CreateWorkflow).ToArray();

                return cfg;
            }
        }

        public void SaveWorkflow(Workflow workflow)
        {
            var record = new TableRecord(workflowsTable.Columns);
            record.SetColumnValue(WorkflowsTable.IdColumn, workflow.Id);
            record.SetColumnValue(WorkflowsTable.WorkflowConfigColumn, workflow.XmlRepresentation);

            using (var connection = connectionProvider.CreateDbConnection())
            {
                // A single upsert with no transaction. IdColumn is passed as the column that
                // identifies which row to update.
                connection.UpdateOrInsertTableRecord(workflowsTable.TableName, record, WorkflowsTable.IdColumn);
            }
			// Reached only when the upsert returned without throwing, after the connection has
			// been disposed.
			RaiseVersionChanged();
        }
		
		/// <summary>
		/// Handlers run synchronously on the thread that called SaveWorkflow or DeleteWorkflow.
		/// </summary>
		public event Action VersionChanged;
		
		private static Workflow CreateWorkflow(IDataRecord record)
        {
            // If the column holds DBNull, the string cast throws InvalidCastException.
            var configXml = (string)record[WorkflowsTable.WorkflowConfigColumn.Name];
            return XmlTools.CreateFromXmlString<Workflow>(configXml);
        }
		
		private void RaiseVersionChanged()
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the null check and the call cannot cause a NullReferenceException.
			var versionChanged = VersionChanged;
			if (versionChanged != null) versionChanged();
		}        
    }
}
