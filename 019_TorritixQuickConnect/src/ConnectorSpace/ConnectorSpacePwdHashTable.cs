/*
 * Defines the companion table that holds one password hash per connector-space object, named after
 * the main connector-space table. For a main table named "cs" the table is "cs_pwdhash" with
 * primary key constraint "PK_cs_pwdhash".
 */
using System;
using System.Data;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;
using NLog;
namespace Torritix.QuickConnect.ConnectorSpace
{
    internal class ConnectorSpacePwdHashTable : StorageTable
    {
        public static readonly TableColumn ObjectIdColumn =
            new TableColumn("objectId", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static readonly TableColumn ObjectTypeColumn =
            new TableColumn("objectType", "nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn PwdHashColumn =
            new TableColumn("pwdHash", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn OriginalUtcTimeColumn =
            new TableColumn("originalUtcTime", "datetime not null", SqlDbType.DateTime);

        public ConnectorSpacePwdHashTable(ConnectorSpaceTable mainTable) : base(mainTable.TableName + "_pwdhash")
        {
            Columns.AddColumn(ObjectIdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(PwdHashColumn);
            Columns.AddColumn(OriginalUtcTimeColumn);
            // The composite key on objectId and objectType allows a single hash row for each
            // object of a given type; a second insert for the same pair violates the key.
            SetPrimaryKeyConstraint(string.Format("PK_{0}", TableName), new[] { ObjectIdColumn, ObjectTypeColumn });
        }
    }
}
