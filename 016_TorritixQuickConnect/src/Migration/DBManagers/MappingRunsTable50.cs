/*
 * Describes the sh_mappingRuns table, with one row per mapping run. A row holds an identity run
 * id, the service that ran it and whether it was an unmapping run. It also holds the linked
 * connection pair and object type pair with each side's id and name, the run configuration and
 * counters as XML, start and end times, a scheduled flag and an error message. The table has no
 * foreign keys and a parameterless constructor, so it can be built before the tables that
 * reference it. MappingOperationsTable50 takes an instance of it and points its mappingRunId key
 * at the static RunIdColumn.
 */
using System;

using Torritix.QuickConnect.QcProjects.Tables;
using System.Data;

namespace Torritix.QuickConnect.Migration.DBManagers
{
    class MappingRunsTable50
        : StorageTable
    {
        #region columns
        /// <summary>
        /// This column is the target of the mappingRunId foreign key in MappingOperationsTable50.
        /// It is the only column here built with the fourth constructor argument set to true.
        /// </summary>
        public static readonly TableColumn RunIdColumn                    = new TableColumn("runId",                    QcTableCreationStrings.BigIntIdentityPrimaryKeyColumn, SqlDbType.BigInt, true);

        public static readonly TableColumn ServiceIdColumn                = new TableColumn("serviceId",                QcTableCreationStrings.UniqueIdentifierNotNullColumn,   SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ServiceNameColumn              = new TableColumn("serviceName",              QcTableCreationStrings.NVarchar1024,                    SqlDbType.NVarChar);
        public static readonly TableColumn IsUnmappingRunColumn           = new TableColumn("isUnmappingRun",           QcTableCreationStrings.BitColumn,                       SqlDbType.Bit);
        /// <summary>
        /// Connection and object type columns come in pairs, numbered 1 and 2 for the two sides of
        /// the linked pair. Ids use the not-null uniqueidentifier creation string, and names and
        /// types use the not-null nvarchar string of length 1024.
        /// </summary>
        public static readonly TableColumn LinkedConnectionsPairIdColumn  = new TableColumn("linkedConnectionsPairId",  QcTableCreationStrings.UniqueIdentifierNotNullColumn,   SqlDbType.UniqueIdentifier);
        public static readonly TableColumn LinkedObjectTypesPairIdColumn  = new TableColumn("linkedObjectTypesPairId",  QcTableCreationStrings.UniqueIdentifierNotNullColumn,   SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection1IdColumn            = new TableColumn("connection1Id",            QcTableCreationStrings.UniqueIdentifierNotNullColumn,   SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection2IdColumn            = new TableColumn("connection2Id",            QcTableCreationStrings.UniqueIdentifierNotNullColumn,   SqlDbType.UniqueIdentifier);
        public static readonly TableColumn Connection1NameColumn          = new TableColumn("connection1Name",          QcTableCreationStrings.NVarcharNotNull1024,         SqlDbType.NVarChar);
        public static readonly TableColumn Connection2NameColumn          = new TableColumn("connection2Name",          QcTableCreationStrings.NVarcharNotNull1024,         SqlDbType.NVarChar);
        public static readonly TableColumn ObjectType1Column              = new TableColumn("objectType1",              QcTableCreationStrings.NVarcharNotNull1024,         SqlDbType.NVarChar);
        public static readonly TableColumn ObjectType2Column              = new TableColumn("objectType2",              QcTableCreationStrings.NVarcharNotNull1024,         SqlDbType.NVarChar);
        /// <summary>
        /// Uses the plain XmlColumn string, not the NotNull variant that MappingOperationsTable50
        /// uses for its object columns.
        /// </summary>
        public static readonly TableColumn RunConfigurationColumn         = new TableColumn("runConfiguration",         QcTableCreationStrings.XmlColumn,                   SqlDbType.Xml);
        
        /// <summary>
        /// Both times use the nullable date-time creation string, so a row may lack either time.
        /// </summary>
        public static readonly TableColumn StartTimeColumn                = new TableColumn("startTime",                QcTableCreationStrings.DateTimeNullableColumn,          SqlDbType.DateTime);
        public static readonly TableColumn EndTimeColumn                  = new TableColumn("endTime",                  QcTableCreationStrings.DateTimeNullableColumn,          SqlDbType.DateTime);

        public static readonly TableColumn IsScheduledColumn              = new TableColumn("isScheduled",              QcTableCreationStrings.BitColumn,                       SqlDbType.Bit);
        public static readonly TableColumn ErrorMessageColumn             = new TableColumn("errorMessage",             QcTableCreationStrings.NVarchar1024,                   SqlDbType.NVarChar);
        
        /// <summary>
        /// Counters are kept as one XML value per run rather than as separate numeric columns.
        /// </summary>
        public static readonly TableColumn CountersColumn                 = new TableColumn("counters",                 QcTableCreationStrings.XmlColumn,                      SqlDbType.Xml);
        #endregion

        /// <summary>
        /// Registers every column defined above, in the same order as the fields are declared.
        /// </summary>
        public MappingRunsTable50()
            : base("sh_mappingRuns")
        {
            Columns.AddColumn(RunIdColumn);
            
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(ServiceNameColumn);
            Columns.AddColumn(IsUnmappingRunColumn);
            Columns.AddColumn(LinkedConnectionsPairIdColumn);
            Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            Columns.AddColumn(Connection1IdColumn);
            Columns.AddColumn(Connection2IdColumn);
            Columns.AddColumn(Connection1NameColumn);
            Columns.AddColumn(Connection2NameColumn);
            Columns.AddColumn(ObjectType1Column);
            Columns.AddColumn(ObjectType2Column);
            Columns.AddColumn(RunConfigurationColumn);
            
            Columns.AddColumn(StartTimeColumn);
            Columns.AddColumn(EndTimeColumn);

            Columns.AddColumn(IsScheduledColumn);
            Columns.AddColumn(ErrorMessageColumn);

            Columns.AddColumn(CountersColumn);
        }
    };
}
