/*
 * Describes the ps_OperationHistory table as a StorageTable with fifteen static TableColumn
 * descriptors, each giving the column name, its SQL type text and a SqlDbType, which the
 * constructor adds to Columns in declaration order. The table name and every column definition
 * match PasswordOperationHistoryTable50 one for one, but the two classes keep separate copies, so
 * an edit to one is not seen by the other.
 */
namespace Torritix.QuickConnect.Migration
{
    using System.Data;
    using Torritix.QuickConnect.QcProjects.Tables;

    internal class PasswordOperationHistoryTable51 : StorageTable
    {
        public static readonly TableColumn InputIdColumn = new TableColumn("inputId", "bigint not null", SqlDbType.Int /* !!! not BigInt */);
        public static readonly TableColumn OriginalUtcTimeColumn = new TableColumn("originalUtcTime", "datetime not null", SqlDbType.DateTime);
        public static readonly TableColumn ApplyTimeColumn = new TableColumn("applyTime", "datetime not null", SqlDbType.DateTime);
        /// <summary>
        /// Connection and object ids are uniqueidentifier columns that forbid null, so each row
        /// must carry all four of them.
        /// </summary>
        public static readonly TableColumn SourceConnectionIdColumn = new TableColumn("sourceConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn SourceObjectTypeColumn = new TableColumn("sourceObjectType", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static readonly TableColumn SourceObjectIdColumn = new TableColumn("sourceObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// The source and target objects are stored as xml that every row must include, unlike the
        /// free-text results column.
        /// </summary>
        public static readonly TableColumn SourceObjectColumn = new TableColumn("sourceObject", "xml not null", SqlDbType.Xml);
        public static readonly TableColumn TargetConnectionIdColumn = new TableColumn("targetConnectionId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn TargetObjectTypeColumn = new TableColumn("targetObjectType", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static readonly TableColumn TargetObjectIdColumn = new TableColumn("targetObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn TargetObjectColumn = new TableColumn("targetObject", "xml not null", SqlDbType.Xml);
        /// <summary>
        /// Stored as bit, which is read back as a bool flag for each operation.
        /// </summary>
        public static readonly TableColumn IsFailedColumn = new TableColumn("isFailed", "bit not null", SqlDbType.Bit);
        /// <summary>
        /// runResults and serviceName are the only columns here that allow null.
        /// </summary>
        public static readonly TableColumn RunResultsColumn = new TableColumn("runResults", "ntext", SqlDbType.NText);
        public static readonly TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn("serviceName", "nvarchar(1024)", SqlDbType.NVarChar);

        /// <summary>
        /// Hands the table name to the base class before any column is added, then adds each column
        /// in field order.
        /// </summary>
        public PasswordOperationHistoryTable51()
            : base("ps_OperationHistory")
        {
            this.Columns.AddColumn(InputIdColumn);
            this.Columns.AddColumn(OriginalUtcTimeColumn);
            this.Columns.AddColumn(ApplyTimeColumn);
            this.Columns.AddColumn(SourceConnectionIdColumn);
            this.Columns.AddColumn(SourceObjectTypeColumn);
            this.Columns.AddColumn(SourceObjectIdColumn);
            this.Columns.AddColumn(SourceObjectColumn);
            this.Columns.AddColumn(TargetConnectionIdColumn);
            this.Columns.AddColumn(TargetObjectTypeColumn);
            this.Columns.AddColumn(TargetObjectIdColumn);
            this.Columns.AddColumn(TargetObjectColumn);
            this.Columns.AddColumn(IsFailedColumn);
            this.Columns.AddColumn(RunResultsColumn);
            this.Columns.AddColumn(ServiceIdColumn);
            this.Columns.AddColumn(ServiceNameColumn);
        }
    }
}
