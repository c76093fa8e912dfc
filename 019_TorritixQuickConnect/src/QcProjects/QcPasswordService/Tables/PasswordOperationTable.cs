/*
 * Defines the ps_Operation table, where each row is one password operation tied to an input id and
 * a rule id, carrying source and target connections and objects, the password, a failure flag, a
 * retry count and a service id. TableConverters turns PasswordOperationEntry values into records
 * built from this column set and reads them back by column Name, so each field here must match a
 * property cast there. Source and target objects appear both as plain type and id columns and as
 * whole XML objects.
 */
using System.Data;

using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService.Tables
{
    /// <summary>
    /// Definition of the password operations table
    /// </summary>
    internal class PasswordOperationTable : StorageTable
    {
        /// <summary>
        /// The database assigns the id; the write converter leaves it unset and the read converter
        /// casts it to long.
        /// </summary>
        public static TableColumn IdColumn = new TableColumn(
            "id",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt,
            true);

        /// <summary>
        /// Set from entry.InputId; the read converter casts the stored value to long.
        /// </summary>
        public static TableColumn InputIdColumn = new TableColumn(
            "inputId",
            "bigint not null",
            SqlDbType.Int);

        public static TableColumn OriginalUtcTimeColumn = new TableColumn(
            "originalUtcTime",
            "datetime not null",
            SqlDbType.DateTime);

        /// <summary>
        /// The only nullable datetime here: the write converter passes it through
        /// SetColumnValueIfNotNull, which skips a null value, and on read a NULL becomes
        /// DateTime.MinValue through ReadStructColumnValue.
        /// </summary>
        public static TableColumn ApplyTimeColumn = new TableColumn(
            "applyTime",
            "datetime",
            SqlDbType.DateTime);

        public static TableColumn RuleIdColumn = new TableColumn(
            "ruleId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        public static TableColumn SourceConnectionIdColumn = new TableColumn(
            "sourceConnectionId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        /// <summary>
        /// Filled from entry.SourceObject.ObjectType rather than from a separate entry property;
        /// the target type column works the same way.
        /// </summary>
        public static TableColumn SourceObjectTypeColumn = new TableColumn(
            "sourceObjectType",
            "nvarchar(4000) not null",
            SqlDbType.NVarChar);

        /// <summary>
        /// Unlike objectId in ps_Input, which is nvarchar text, both object ids here are
        /// uniqueidentifier values read back as Guid.
        /// </summary>
        public static TableColumn SourceObjectIdColumn = new TableColumn(
            "sourceObjectId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        /// <summary>
        /// Written with XmlTools.GetXmlRepresentation and read back with
        /// XmlTools.CreateFromXmlString as a SystemEntry.
        /// </summary>
        public static TableColumn SourceObjectColumn = new TableColumn(
            "sourceObject",
            "xml not null",
            SqlDbType.Xml);

        public static TableColumn TargetConnectionIdColumn = new TableColumn(
            "targetConnectionId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        public static TableColumn TargetObjectTypeColumn = new TableColumn(
            "targetObjectType",
            "nvarchar(4000) not null",
            SqlDbType.NVarChar);

        public static TableColumn TargetObjectIdColumn = new TableColumn(
            "targetObjectId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        public static TableColumn TargetObjectColumn = new TableColumn(
            "targetObject",
            "xml not null",
            SqlDbType.Xml);

        public static TableColumn PasswordColumn = new TableColumn(
            "password",
            "nvarchar(4000) not null",
            SqlDbType.NVarChar);

        public static TableColumn IsFailedColumn = new TableColumn(
            "isFailed",
            "bit not null",
            SqlDbType.Bit);

        public static TableColumn RetryCountColumn = new TableColumn(
            "retryCount",
            "int not null",
            SqlDbType.Int);

        public static TableColumn ServiceIdColumn = new TableColumn(
            "serviceId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        /// <summary>
        /// Nullable, and neither operation converter sets or reads it, so inserted rows can leave
        /// it empty.
        /// </summary>
        public static TableColumn LockingGuidColumn = new TableColumn(
            "lockingGuid",
            "uniqueidentifier",
            SqlDbType.UniqueIdentifier);

        /// <summary>
        /// Initialize class instance
        /// </summary>
        public PasswordOperationTable() :
            base("ps_Operation")
        {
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
            Columns.AddColumn(PasswordColumn);
            Columns.AddColumn(IsFailedColumn);
            Columns.AddColumn(RetryCountColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(LockingGuidColumn);
        }
    }
}
