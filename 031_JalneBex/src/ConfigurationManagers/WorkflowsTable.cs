using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
    // This tables represents light list of workflows created from wf config 
    // but without schedule info
    internal class WorkflowsTable : StorageTable
    {
        /// <summary>
        /// Referenced by the workflow schedule table as the target of its cascading foreign key.
        /// </summary>
        public WorkflowsTable()
            : base( @"workflows")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(WorkflowConfigColumn);
        }

        #region column descriptors

        public static readonly TableColumn IdColumn =
            new TableColumn(@"id", @"uniqueidentifier primary key", System.Data.SqlDbType.UniqueIdentifier);

        public static readonly TableColumn WorkflowConfigColumn =
            new TableColumn(@"workflowConfig", @"xml not null", SqlDbType.Xml);


        #endregion
    }
}
