/*
 * Defines one connector space table per connection, where each row holds an object's id, type and
 * xml system entry, plus an optional xml value for loaded reference attributes.
 */
using System;
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConnectorSpace
{
    internal class ConnectorSpaceTable : StorageTable
    {
        /// <summary>
        /// The "N" format writes the GUID as 32 hex digits with no hyphens, so each connection gets
        /// its own table name of the form connectorSpace_ followed by those digits.
        /// </summary>
        public ConnectorSpaceTable(Guid connectionId) 
            : base(string.Format("connectorSpace_{0}", connectionId.ToString("N")))
        {
            Columns.AddColumn(ObjectIdColumn);
            Columns.AddColumn(ObjectTypeColumn);
            Columns.AddColumn(SystemEntryColumn);
            Columns.AddColumn(LoadedRefAttrsColumn);
            // The key is the pair (objectId, objectType), so one id may appear once per object
            // type.
            PrimaryKeyColumns.AddColumn(ObjectIdColumn);
            PrimaryKeyColumns.AddColumn(ObjectTypeColumn);
        }

        public static readonly TableColumn ObjectIdColumn = new TableColumn(@"objectId", @"uniqueidentifier not null", SqlDbType.UniqueIdentifier);
        public static readonly TableColumn ObjectTypeColumn = new TableColumn(@"objectType", @"nvarchar(256) not null", SqlDbType.NVarChar);
        public static readonly TableColumn SystemEntryColumn = new TableColumn(@"systemEntry", @"xml not null", SqlDbType.Xml);
        public static readonly TableColumn LoadedRefAttrsColumn = new TableColumn(@"loadedRefAttrs", @"xml", SqlDbType.Xml);
    }
}
