/*
 * Defines the ps_Input table of incoming password entries, one row per object and connection with
 * its UTC time, object type, object id, password and service id. The input converters in
 * TableConverters build records from this column set and read values back by each field's Name, so
 * these SQL names are the keys their casts depend on.
 */
using System.Data;

using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService.Tables
{
    /// <summary>
    /// Definition of the input table
    /// </summary>
    internal class InputTable : StorageTable
    {
        public static TableColumn IdColumn = new TableColumn(
            "id",
            "bigint identity(1,1) primary key",
            SqlDbType.BigInt,
            true);

        public static TableColumn UtcTimeColumn = new TableColumn(
            "utcTime",
            "datetime not null",
            SqlDbType.DateTime);

        public static TableColumn ConnectionIdColumn = new TableColumn(
            "connectionId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        public static TableColumn ObjectTypeColumn = new TableColumn(
            "objectType",
            "nvarchar(4000) not null",
            SqlDbType.NVarChar);

        public static TableColumn ObjectIdColumn = new TableColumn(
            "objectId",
            "nvarchar(4000) not null",
            SqlDbType.NVarChar);

        /// <summary>
        /// Unlike the other data columns, password has no not null clause, so the database accepts
        /// input rows without a password.
        /// </summary>
        public static TableColumn PasswordColumn = new TableColumn(
            "password",
            "nvarchar(4000)",
            SqlDbType.NVarChar);

        public static TableColumn ServiceIdColumn = new TableColumn(
            "serviceId",
            "uniqueidentifier not null",
            SqlDbType.UniqueIdentifier);

        /// <summary>
        /// Nullable, and neither input converter sets or reads it, so rows can be inserted without
        /// a value here.
        /// </summary>
        public static TableColumn LockingGuidColumn = new TableColumn(
            "lockingGuid",
            "uniqueidentifier",
            SqlDbType.UniqueIdentifier);

        /// <summary>
        /// Initialize instance of the class
        /// </summary>
        public InputTable() :
            base("ps_Input")
        {
            // TableRecord instances for this table are created from this collection, so a column
            // not added here cannot be set by the converters.
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(UtcTimeColumn);
            Columns.AddColumn(ConnectionIdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(ObjectIdColumn);
            Columns.AddColumn(PasswordColumn);
            Columns.AddColumn(ServiceIdColumn);
            Columns.AddColumn(LockingGuidColumn);
        }
    }
}
