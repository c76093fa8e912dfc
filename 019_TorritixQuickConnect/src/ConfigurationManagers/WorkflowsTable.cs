/*
 * Defines the workflows table, where each workflow's configuration is held as XML under a unique
 * id; the schedule table's foreign key points at its id column.
 */
using System.Data;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

namespace Torritix.QuickConnect.ConfigurationManagers
{
    internal class WorkflowsTable : StorageTable
    {
        /// <summary>
        /// Referenced as the foreign key target by WorkflowsScheduleTable.
        /// </summary>
        public static readonly TableColumn IdColumn = new TableColumn("id", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn WorkflowConfigColumn = new TableColumn("workflowConfig", "xml not null", SqlDbType.Xml);

        public WorkflowsTable()
            : base("workflows")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(WorkflowConfigColumn);
        }
    }
}
