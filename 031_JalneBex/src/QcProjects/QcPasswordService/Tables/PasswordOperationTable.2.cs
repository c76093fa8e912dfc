using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.QcProjects.QcPasswordService.Tables
{
    /// <summary>
    /// Describes the ps_Operation table; the column list is the static TableColumn fields below,
    /// added in a fixed order by the constructor.
    /// </summary>
    internal class PasswordOperationTable : StorageTable
    {
        public PasswordOperationTable()
            : base("ps_Operation")
        {
            // Columns are added in this order, so moving a line changes the column order of the
            // table definition built from this list.
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(InputIdColumn);
            Columns.AddColumn(OriginalUtcTimeColumn);
            Columns.AddColumn(ApplyTimeColumn);
            Columns.AddColumn(RuleIdColumn);
            Columns.AddColumn(SourceConnectionIdColumn);
            Columns.AddColumn(SourceObjectTypeColumn);
            Columns.AddColumn(SourceObjectIdColumn);
            Columns.AddColumn(SourceObjectColumn);
            Columns.AddColumn(TargetConnectionIdColumn);
            Columns.AddColumn(TargetObjectTypeColumn);
            Columns.AddColumn(TargetObjectIdColumn);
            Columns.AddColumn(TargetObjectColumn);
            Columns.AddColumn(RequestColumn);
            Columns.AddColumn(IsFailedColumn);
            Columns.AddColumn(RetryCountColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(LockingGuidColumn);
        }

        /// <summary>
        /// The SQL type is bigint but the parameter type is SqlDbType.Int, so ids above the Int32
        /// range would not fit a parameter built from this column.
        /// </summary>
        public static TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) not null", SqlDbType.Int, true);
        /// <summary>
        /// Declared bigint in SQL but mapped to SqlDbType.Int, the same mismatch as the id column.
        /// </summary>
        public static TableColumn InputIdColumn = new TableColumn("inputId", "bigint not null", SqlDbType.Int);
        public static TableColumn OriginalUtcTimeColumn = new TableColumn("originalUtcTime", "datetime not null", SqlDbType.DateTime);
        /// <summary>
        /// The only nullable datetime here; originalUtcTime is required, applyTime may be empty.
        /// </summary>
        public static TableColumn ApplyTimeColumn = new TableColumn("applyTime", "datetime", SqlDbType.DateTime);
        public static TableColumn RuleIdColumn = new TableColumn("ruleId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn SourceConnectionIdColumn = new TableColumn("sourceConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn SourceObjectTypeColumn = new TableColumn("sourceObjectType", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static TableColumn SourceObjectIdColumn = new TableColumn("sourceObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn SourceObjectColumn = new TableColumn("sourceObject", "xml not null", SqlDbType.Xml);
        public static TableColumn TargetConnectionIdColumn = new TableColumn("targetConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn TargetObjectTypeColumn = new TableColumn("targetObjectType", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static TableColumn TargetObjectIdColumn = new TableColumn("targetObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static TableColumn TargetObjectColumn = new TableColumn("targetObject", "xml not null", SqlDbType.Xml);
        public static TableColumn RequestColumn = new TableColumn("request", "xml not null", SqlDbType.Xml);
        public static TableColumn IsFailedColumn = new TableColumn("isFailed", "bit not null", SqlDbType.Bit);
        public static TableColumn RetryCountColumn = new TableColumn("retryCount", "int not null", SqlDbType.Int);
        public static TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// Nullable, unlike serviceId and the other identifiers, so a row can exist with no locking
        /// value set.
        /// </summary>
        public static TableColumn LockingGuidColumn = new TableColumn("lockingGuid", "uniqueidentifier", SqlDbType.UniqueIdentifier);
    }
}
