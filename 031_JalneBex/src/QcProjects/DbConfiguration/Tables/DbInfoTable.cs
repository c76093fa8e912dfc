/*
 * Defines the dbInfo table holding a version number, a replication group id and a shared key hash;
 * each column pairs its SQL definition text with a SqlDbType.
 */
namespace JalneBex.QcProjects.DbConfiguration.Tables
{
    using System.Data;

    using JalneBex.QcProjects.Tables;

    internal class DbInfoTable : StorageTable
    {
        #region Columns

        public static TableColumn VersionColumn = new TableColumn("version", "bigint not null", SqlDbType.BigInt);
        public static TableColumn ReplicationGroupIdColumn = new TableColumn("replicationGroupId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// Unlike the other two columns, the hash is declared without not null, so it may be null
        /// in a row.
        /// </summary>
        public static TableColumn SharedKeyHashColumn = new TableColumn("sharedKeyHash", "nvarchar(4000)", SqlDbType.NVarChar);
        #endregion

        #region Constructors

        public DbInfoTable() : base("dbInfo")
        {
            this.Columns.AddColumn(VersionColumn);
            this.Columns.AddColumn(ReplicationGroupIdColumn);
            this.Columns.AddColumn(SharedKeyHashColumn);
        }

        #endregion
    }
}
