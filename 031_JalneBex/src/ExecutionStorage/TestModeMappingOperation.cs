/*
 * Holds a test-mode mapping operation built from a source and a target connection id, adding
 * nullable source and target object ids and a flag telling whether the objects are already mapped;
 * all three are data members, so they are written and read with the rest of the data contract.
 */
using System;
using System.Runtime.Serialization;

using JalneBex.Common;
using JalneBex.Common.Operations;
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;
using JalneBex.SyncHistory;

namespace JalneBex.ExecutionStorage
{
	#region TestMode: Mapping operation
	[DataContract]
	public class TestModeMappingOperation : MappingOperationBase, IMappingOperation
	{
		#region Fields
		[DataMember]
		private int? sourceObjectId = default(int?);
		[DataMember]
		private int? targetObjectId = default(int?);
		[DataMember]
		private bool isAlreadyMapped = false;
		#endregion

		/// <summary>
		/// Both connection ids go straight to the base constructor; this class adds no checks of
		/// its own.
		/// </summary>
		public TestModeMappingOperation(Guid asSourceConnectionId, Guid asTargetConnectionId)
			: base(asSourceConnectionId, asTargetConnectionId)
		{
		}

		public int? SourceObjectId
		{
			get { return sourceObjectId; }
			set { sourceObjectId = value; }
		}

		public int? TargetObjectId
		{
			get { return targetObjectId; }
			set { targetObjectId = value; }
		}

		public bool IsAlreadyMapped
		{
			get { return isAlreadyMapped; }
			set { isAlreadyMapped = value; }
		}
	}
	#endregion
}
