/*
 * Defines the schema of the dbInfo storage table: a database-generated bigint key, a required
 * version, a required replication group GUID and a shared key hash, added to Columns in the
 * constructor in that order.
 */
using System.Data;
using System.Security;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.QcProjects.DbConfiguration.Tables
{
    internal class DbInfoTable : StorageTable
    {
        public static TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, autoGenerate: true);
        public static TableColumn VersionColumn = new TableColumn("version", "bigint not null", SqlDbType.BigInt);
        public static TableColumn ReplicationGroupIdColumn = new TableColumn("replicationGroupId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// Its SQL type has no not null, so unlike the other non-key columns this one may hold
        /// NULL.
        /// </summary>
        public static TableColumn SharedKeyHashColumn = new TableColumn("sharedKeyHash", "nvarchar(4000)", SqlDbType.NVarChar);

        public DbInfoTable()
            : base("dbInfo")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(VersionColumn);
            Columns.AddColumn(ReplicationGroupIdColumn);
            Columns.AddColumn(SharedKeyHashColumn);
        }
    }
}
