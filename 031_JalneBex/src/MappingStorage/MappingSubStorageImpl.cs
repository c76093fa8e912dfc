/*
 * Acts as a lightweight view onto one linked-object-types pair inside a parent MappingStorageImpl.
 * It holds only the pair id and the parent, and every operation forwards to the parent with that
 * id added, so all data and database work happen in the parent. Overloads that take a
 * QcObjectIdentifier turn it into a Guid anchor with AsAnchor and then reuse the Guid overload.
 */
using System;
using JalneBex.ConnectorModel;
using JalneBex.ConnectorSpace;
using JalneBex.ExecutionStorage;
using JalneBex.QcDbConnection;

namespace JalneBex.MappingStorage
{
	internal class MappingSubStorageImpl : IMappingSubStorage
	{
		#region Fields

		private readonly Guid linkedObjectTypesPairId;
		private readonly MappingStorageImpl parent;

		#endregion

		#region Constructor

		public MappingSubStorageImpl(Guid linkedObjectTypesPairId, MappingStorageImpl parent) 
		{
			this.linkedObjectTypesPairId = linkedObjectTypesPairId;
            this.parent = parent;
		}

		#endregion

		#region IMappingSubStorage Members

		/// <summary>
		/// Read from the parent each time rather than stored, so it always matches the parent
		/// storage.
		/// </summary>
		public Guid LinkedConnectionsPairId 
		{
			get { return parent.LinkedConnectionsPairId; }
		}

		public Guid LinkedObjectTypesPairId 
		{
			get { return linkedObjectTypesPairId; }
		}

		public void SaveMappingData(MappingData data)
		{
			parent.SaveMappingData(data, linkedObjectTypesPairId);
		}

		public MappingData GetMappingDataFor(Guid connectionId, QcObjectIdentifier objectId)
		{
			// AsAnchor turns the identifier into the Guid key used for lookups, so both overloads
			// end in the same parent call.
			return GetMappingDataFor(connectionId, objectId.AsAnchor());
		}

		public MappingData GetMappingDataFor(Guid connectionId, Guid objectAnchor)
		{
			return parent.GetMappingDataFor(connectionId, objectAnchor, linkedObjectTypesPairId);
		}

		public void Unmap(MappingData data)
		{
			parent.Unmap(data, linkedObjectTypesPairId);
		}

		public void UnmapObject(Guid connectionId, QcObjectIdentifier objectId)
		{
			UnmapObject(connectionId, objectId.AsAnchor());
		}

		public void UnmapObject(Guid connectionId, Guid objectAnchor)
		{
			parent.UnmapObject(connectionId, objectAnchor, linkedObjectTypesPairId);
		}

		/// <summary>
		/// Removes mappings only for this types pair, because the parent call is scoped by its id.
		/// </summary>
		public void UnmapAll()
		{
			parent.UnmapAll(linkedObjectTypesPairId);
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// These overloads differ only in the destination table type and in whether the source and
		/// target are import execution storages or connector sub-spaces. Each one forwards
		/// unchanged to the matching parent overload and passes along the caller's open connection,
		/// so the inserts run on that connection.
		/// </summary>
		internal void InsertAlreadyMappedObjects(MappedTable toTable,
			ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
		{
			parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetImportStorage, dbConnection);
		}
		internal void InsertAlreadyMappedObjects(ClearMappingTable toTable,
			ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
		{
			parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetImportStorage, dbConnection);
		}
		internal void InsertAlreadyMappedObjects(ReferencesDictionaryTable toTable,
			ImportExecutionStorage sourceImportStorage, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
		{
			parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetImportStorage, dbConnection);
		}
		internal void InsertAlreadyMappedObjects(ReferencesDictionaryTable toTable,
			ConnectorSubSpace sourceSubSpace, ImportExecutionStorage targetImportStorage, IQcDbConnection dbConnection)
		{
			parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceSubSpace, targetImportStorage, dbConnection);
		}
		internal void InsertAlreadyMappedObjects(ReferencesDictionaryTable toTable,
			ImportExecutionStorage sourceImportStorage, ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
		{
			parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceImportStorage, targetSubSpace, dbConnection);
		}
		internal void InsertAlreadyMappedObjects(ReferencesDictionaryTable toTable,
			ConnectorSubSpace sourceSubSpace, ConnectorSubSpace targetSubSpace, IQcDbConnection dbConnection)
		{
			parent.InsertAlreadyMappedObjects(linkedObjectTypesPairId, toTable, sourceSubSpace, targetSubSpace, dbConnection);
		}
		#endregion
	}
}
