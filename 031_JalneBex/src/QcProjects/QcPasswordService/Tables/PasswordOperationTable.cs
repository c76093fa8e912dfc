/*
 * Describes the ps_Operation table. The constructor registers its columns in a fixed order, and
 * TableConverters uses the same static readonly column objects to write rows without the identity
 * id and read them back by name. Compared with ps_OperationHistory, it adds id, ruleId, retryCount
 * and request, lacks runResults and serviceName, and lets applyTime be NULL.
 */
namespace JalneBex.QcProjects.QcPasswordService.Tables
{
    using System.Data;
    using JalneBex.QcProjects.Tables;

    internal partial class PasswordOperationTable : StorageTable
    {
        /// <summary>
        /// The static readonly fields below are initialized before this constructor first runs, so
        /// they already hold their columns when it adds them, even though they are declared later.
        /// </summary>
        public PasswordOperationTable()
            : base("ps_Operation")
        {
            this.Columns.AddColumn(IdColumn);
            this.Columns.AddColumn(InputIdColumn);
            this.Columns.AddColumn(OriginalUtcTimeColumn);
            this.Columns.AddColumn(ApplyTimeColumn);
            this.Columns.AddColumn(RuleIdColumn);
            this.Columns.AddColumn(SourceConnectionIdColumn);
            this.Columns.AddColumn(TargetConnectionIdColumn);
            this.Columns.AddColumn(SourceObjectTypeColumn);
            this.Columns.AddColumn(TargetObjectTypeColumn);
            this.Columns.AddColumn(SourceObjectIdColumn);
            this.Columns.AddColumn(TargetObjectIdColumn);
            this.Columns.AddColumn(SourceObjectColumn);
            this.Columns.AddColumn(TargetObjectColumn);
            this.Columns.AddColumn(IsFailedColumn);
            this.Columns.AddColumn(RetryCountColumn);
            this.Columns.AddColumn(ServiceIdColumn);
            this.Columns.AddColumn(RequestColumn);
            this.Columns.AddColumn(LockingGuidColumn);
        }

        /// <summary>
        /// id is a bigint identity column: the writer never sets it, and the reader unboxes it as
        /// long.
        /// </summary>
        public static readonly TableColumn IdColumn = new TableColumn("id", "bigint identity(1,1) not null", SqlDbType.Int, true);
        public static readonly TableColumn InputIdColumn = new TableColumn("inputId", "bigint not null", SqlDbType.Int);
        public static readonly TableColumn OriginalUtcTimeColumn = new TableColumn("originalUtcTime", "datetime not null", SqlDbType.DateTime);
        /// <summary>
        /// applyTime is the only nullable datetime here. The writer skips a null ApplyTime, and the
        /// reader turns NULL into DateTime.MinValue, so a row written without an apply time reads
        /// back with DateTime.MinValue.
        /// </summary>
        public static readonly TableColumn ApplyTimeColumn = new TableColumn("applyTime", "datetime", SqlDbType.DateTime);
        public static readonly TableColumn RuleIdColumn = new TableColumn("ruleId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceConnectionIdColumn = new TableColumn("sourceConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceObjectTypeColumn = new TableColumn("sourceObjectType", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static readonly TableColumn SourceObjectIdColumn = new TableColumn("sourceObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceObjectColumn = new TableColumn("sourceObject", "xml not null", SqlDbType.Xml);
        public static readonly TableColumn TargetConnectionIdColumn = new TableColumn("targetConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn TargetObjectTypeColumn = new TableColumn("targetObjectType", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static readonly TableColumn TargetObjectIdColumn = new TableColumn("targetObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn TargetObjectColumn = new TableColumn("targetObject", "xml not null", SqlDbType.Xml);
        public static readonly TableColumn IsFailedColumn = new TableColumn("isFailed", "bit not null", SqlDbType.Bit);
        /// <summary>
        /// retryCount is read with an (int) cast, so the stored value must be a 32-bit integer.
        /// </summary>
        public static readonly TableColumn RetryCountColumn = new TableColumn("retryCount", "int not null", SqlDbType.Int);
        public static readonly TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// request holds the operation request's XML as ntext, and the reader casts it to string
        /// before passing it to CreateFromXmlString.
        /// </summary>
        public static readonly TableColumn RequestColumn = new TableColumn("request", "ntext", SqlDbType.NText);
    }
}
