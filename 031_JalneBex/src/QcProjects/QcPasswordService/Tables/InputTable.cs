/*
 * Describes the ps_Input table. The constructor registers eight columns in a fixed order on the
 * base table's Columns, and the converters address the same static column objects by name.
 */
namespace JalneBex.QcProjects.QcPasswordService.Tables
{
    using System.Data;
    using JalneBex.QcProjects.Tables;

    internal class InputTable : StorageTable
    {
        public InputTable()
            : base(
                "ps_Input")
        {
            this.Columns.AddColumn(IdColumn);
            this.Columns.AddColumn(UtcTimeColumn);
            this.Columns.AddColumn(ConnectionIdColumn);
            this.Columns.AddColumn(ObjectTypeColumn);
            this.Columns.AddColumn(ObjectIdColumn);
            this.Columns.AddColumn(PasswordColumn);
            this.Columns.AddColumn(ServiceIdColumn);
            this.Columns.AddColumn(LockingGuidColumn);
        }

        /// <summary>
        /// Static field initializers run before the first instance constructor, so these columns
        /// exist when the constructor above adds them. id is a bigint identity column that writers
        /// leave to the database.
        /// </summary>
        public static TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) not null", SqlDbType.Int, true);
        public static TableColumn UtcTimeColumn = new TableColumn("utcTime", "datetime not null", SqlDbType.DateTime);
        public static TableColumn ConnectionIdColumn = new TableColumn("connectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn ObjectTypeColumn = new TableColumn("objectType", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static TableColumn ObjectIdColumn = new TableColumn("objectId", "nvarchar(4000) not null", SqlDbType.NVarChar);
        /// <summary>
        /// password is the only data column here declared without not null.
        /// </summary>
        public static TableColumn PasswordColumn = new TableColumn("password", "nvarchar(4000)", SqlDbType.NVarChar);
        public static TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// lockingGuid is nullable, and neither input converter reads or writes it.
        /// </summary>
        public static TableColumn LockingGuidColumn = new TableColumn("lockingGuid", "uniqueidentifier", SqlDbType.UniqueIdentifier);
    }
}
