/*
 * Defines the schema of the serviceInstances storage table, one row per service instance: a
 * database-generated bigint key, the service GUID, the computer name, the service version text and
 * a shared key. The constructor adds the columns to Columns in declaration order, and every column
 * except the key is declared not null.
 */
using System.Data;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.QcProjects.DbConfiguration.Tables
{
    internal class ServiceInstancesTable : StorageTable
    {
        /// <summary>
        /// identity(1,1) makes the database assign keys 1, 2, 3 and so on, which is why this column
        /// is flagged autoGenerate.
        /// </summary>
        public static TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, autoGenerate: true);
        public static TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn ComputerNameColumn = new TableColumn("computerName", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static TableColumn ServiceVersionColumn = new TableColumn("serviceVersion", "nvarchar(4000) not null", SqlDbType.NVarChar);
        /// <summary>
        /// Kept as plain nvarchar text here, while dbInfo declares a hash column instead.
        /// </summary>
        public static TableColumn SharedKeyColumn = new TableColumn("sharedKey", "nvarchar(4000) not null", SqlDbType.NVarChar);

        public ServiceInstancesTable()
            : base("serviceInstances")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(ComputerNameColumn);
            Columns.AddColumn(ServiceVersionColumn);
            Columns.AddColumn(SharedKeyColumn);
        }
    }
}
