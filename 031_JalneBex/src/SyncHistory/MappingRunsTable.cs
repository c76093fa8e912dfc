/*
 * Defines the schema of the sh_mappingRuns table as a StorageTable. Each column is a shared static
 * TableColumn that pairs a column name with its SQL type text and the SqlDbType used for
 * parameters, and the constructor registers every one of them on the instance. The table declares
 * no foreign keys, so unlike the workflow tables it stands alone and needs no other table to be
 * built first. Each row records one mapping run: the service, the two linked connections and
 * object types, the run configuration, timing, outcome and counters.
 */
namespace JalneBex.SyncHistory
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Xml.Serialization;
    using JalneBex.QcProjects.Tables;

    /// <summary>
    /// Describes the SQL table for logging mapping runs for
    /// the entire sync history library.
    /// </summary>
    internal class MappingRunsTable : StorageTable
    {
        /// <summary>
        /// runId is declared as an identity twice: in its SQL text, starting at 1 and rising by 1,
        /// and through isIdentity. Rows therefore get their id from the server rather than from the
        /// caller.
        /// </summary>
        public static readonly TableColumn RunIdColumn = new TableColumn("runId", "bigint identity(1,1) primary key", SqlDbType.BigInt, isIdentity: true);
        public static readonly TableColumn ServiceIdColumn = new TableColumn("serviceId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn = new TableColumn("serviceName", "nvarchar(1024)", SqlDbType.NVarChar);
        public static readonly TableColumn IsUnmappingRunColumn = new TableColumn("isUnmappingRun", "bit", SqlDbType.Bit);
        public static readonly TableColumn LinkedConnectionsPairIdColumn = new TableColumn("linkedConnectionsPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn("linkedObjectTypesPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection1IdColumn = new TableColumn("connection1Id", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection2IdColumn = new TableColumn("connection2Id", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        /// <summary>
        /// Connection names and object types are nvarchar(1024) not null, so each holds at most
        /// 1024 characters and must be given on insert.
        /// </summary>
        public static readonly TableColumn Connection1NameColumn = new TableColumn("connection1Name", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn Connection2NameColumn = new TableColumn("connection2Name", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ObjectType1Column = new TableColumn("objectType1", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ObjectType2Column = new TableColumn("objectType2", "nvarchar(1024) not null", SqlDbType.NVarChar);
        public static readonly TableColumn RunConfigurationColumn = new TableColumn("runConfiguration", "xml", SqlDbType.Xml);
        /// <summary>
        /// Both times are SQL datetime, whose range is narrower than DateTime.
        /// DateTimeLimitsCorrector.GetCorrectedValue clamps a value to the SqlDateTime limits; for
        /// example, DateTime.MinValue becomes SqlDateTime.MinValue.
        /// </summary>
        public static readonly TableColumn StartTimeColumn = new TableColumn("startTime", "datetime", SqlDbType.DateTime);
        public static readonly TableColumn EndTimeColumn = new TableColumn("endTime", "datetime", SqlDbType.DateTime);
        public static readonly TableColumn IsScheduledColumn = new TableColumn("isScheduled", "bit", SqlDbType.Bit);
        public static readonly TableColumn ErrorMessageColumn = new TableColumn("errorMessage", "nvarchar(1024)", SqlDbType.NVarChar);
        public static readonly TableColumn CountersColumn = new TableColumn("counters", "xml", SqlDbType.Xml);


        /// <summary>Constructor</summary>
        public MappingRunsTable()
            : base("sh_mappingRuns")
        {
            // Columns are added in the same order as the fields above. Because the fields are
            // static, every table object is given the same TableColumn objects.
            this.Columns.AddColumn(RunIdColumn);
            this.Columns.AddColumn(ServiceIdColumn);
            this.Columns.AddColumn(ServiceNameColumn);
            this.Columns.AddColumn(IsUnmappingRunColumn);
            this.Columns.AddColumn(LinkedConnectionsPairIdColumn);
            this.Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            this.Columns.AddColumn(Connection1IdColumn);
            this.Columns.AddColumn(Connection2IdColumn);
            this.Columns.AddColumn(Connection1NameColumn);
            this.Columns.AddColumn(Connection2NameColumn);
            this.Columns.AddColumn(ObjectType1Column);
            this.Columns.AddColumn(ObjectType2Column);
            this.Columns.AddColumn(RunConfigurationColumn);
            this.Columns.AddColumn(StartTimeColumn);
            this.Columns.AddColumn(EndTimeColumn);
            this.Columns.AddColumn(IsScheduledColumn);
            this.Columns.AddColumn(ErrorMessageColumn);
            this.Columns.AddColumn(CountersColumn);
        }
    }
}
