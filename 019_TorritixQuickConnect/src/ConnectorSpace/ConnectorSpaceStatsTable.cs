/*
 * Defines the companion statistics table, named after the main connector-space table plus
 * "_stats", which records an object count per object type with an import date.
 */
using System;
using System.Data;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ConnectorSpace
{
    internal class ConnectorSpaceStatsTable : StorageTable
    {
        /// <summary>
        /// Ids come from the database identity sequence starting at 1.
        /// </summary>
        public static readonly TableColumn IdColumn =
            new TableColumn("id", "bigint identity(1,1) primary key", SqlDbType.BigInt, true);
        /// <summary>
        /// Nothing makes objectType unique, so each import can add another row for the same type.
        /// </summary>
        public static readonly TableColumn ObjectTypeColumn =
            new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ObjectsCountColumn =
            new TableColumn("objectsCount", "int not null", SqlDbType.Int);
        public static readonly TableColumn ImportDateColumn =
            new TableColumn("importDate", "datetime not null", SqlDbType.DateTime);

        public ConnectorSpaceStatsTable(ConnectorSpaceTable mainTable)
            : base(mainTable.TableName + "_stats")
        {
            Columns.AddColumn(IdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(ObjectsCountColumn);
            Columns.AddColumn(ImportDateColumn);
        }
    }
}
