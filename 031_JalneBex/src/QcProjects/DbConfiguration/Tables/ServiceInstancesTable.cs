/*
 * Defines the serviceInstances table, one row per service instance, identified by a
 * uniqueidentifier service id together with computer name, service version and shared key text;
 * all four columns are declared not null.
 */
namespace JalneBex.QcProjects.DbConfiguration.Tables
{
    using System.Data;

    using JalneBex.QcProjects.Tables;

    internal class ServiceInstancesTable : StorageTable
    {
        #region Columns

        /// <summary>
        /// Static fields, so the converters can refer to these columns by name without an instance
        /// of the table.
        /// </summary>
        public static TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn ComputerNameColumn = new TableColumn("computerName", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static TableColumn ServiceVersionColumn = new TableColumn("serviceVersion", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static TableColumn SharedKeyColumn = new TableColumn("sharedKey", "nvarchar(4000) not null", SqlDbType.NVarChar);

        #endregion

        #region Constructors

        public ServiceInstancesTable() : base("serviceInstances")
        {
            this.Columns.AddColumn(ServiceIdColumn);
            this.Columns.AddColumn(ComputerNameColumn);
            this.Columns.AddColumn(ServiceVersionColumn);
            this.Columns.AddColumn(SharedKeyColumn);
        }

        #endregion
    }
}
