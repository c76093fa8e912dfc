/*
 * Defines the references dictionary table for one workflow run and step run. Each row links a
 * source object GUID to a target object GUID, stores the target object as XML and records the
 * linked object types pair the link belongs to.
 */
using System.Data;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage
{
	internal class ReferencesDictionaryTable : StorageTable
	{
		/// <summary>
		/// The int identity column starts at 1 and steps by 1, giving each row a surrogate primary
		/// key that does not depend on the object ids.
		/// </summary>
		public static readonly TableColumn IdColumn = new TableColumn("id", "int identity(1,1) primary key", SqlDbType.Int, true);
		public static readonly TableColumn SourceObjectIdColumn = new TableColumn("sourceObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
		public static readonly TableColumn TargetObjectIdColumn = new TableColumn("targetObjectId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);
		public static readonly TableColumn TargetObjectColumn = new TableColumn("targetObject", "xml not null", SqlDbType.Xml);
		public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn("linkedObjectTypesPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

		public ReferencesDictionaryTable(long workflowRunId, long stepRunId) :
			base(TableUtils.GetTableName(workflowRunId, stepRunId, "referencesDictionary"))
		{
			Columns.AddColumn(IdColumn);
			Columns.AddColumn(SourceObjectIdColumn);
			Columns.AddColumn(TargetObjectIdColumn);
			Columns.AddColumn(TargetObjectColumn);
			Columns.AddColumn(LinkedObjectTypesPairIdColumn);
			// Separate indexes on both object id columns support lookups from either side of a
			// link.
			Indexes.Add(new TableIndex("sourceObjectIdIdx", SourceObjectIdColumn));
			Indexes.Add(new TableIndex("targetObjectIdIdx", TargetObjectIdColumn));
		}
	}
}
