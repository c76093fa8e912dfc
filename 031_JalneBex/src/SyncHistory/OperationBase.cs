/*
 * A serializable operation record holding its type, its source and target connection ids and
 * objects, the request it carried out and an optional back-sync request. Each property reads and
 * writes its private field with no checks.
 */
using System;
using System.Runtime.Serialization;

using JalneBex.Common.Operations;
using JalneBex.Common.Requests;
using JalneBex.ConnectorModel;

namespace JalneBex.SyncHistory
{
	[DataContract]
	public class OperationBase : IOperation
	{
		/// <summary>
		/// A newly constructed instance starts as Unknown; after deserialization the field holds
		/// whatever was serialized, because it is a data member.
		/// </summary>
		[DataMember]
		private OperationType type = OperationType.Unknown;

		[DataMember]
		private Guid sourceConnectionId;

		[DataMember]
		private Guid targetConnectionId;

		[DataMember]
		private SystemEntry sourceSystemEntry;

		[DataMember]
		private SystemEntry targetSystemEntry;

		/// <summary>
		/// Members are serialized under these field names, not the property names, so renaming a
		/// field changes the serialized shape even though the public property stays the same.
		/// </summary>
		[DataMember]
		private Request operationRequest;

		[DataMember]
		private Request backSyncRequest;

		public OperationType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		public Guid SourceConnectionId
		{
			get { return this.sourceConnectionId; }
			set { this.sourceConnectionId = value; }
		}

		public Guid TargetConnectionId
		{
			get { return this.targetConnectionId; }
			set { this.targetConnectionId = value; }
		}

		public SystemEntry SourceObject
		{
			get { return this.sourceSystemEntry; }
			set { this.sourceSystemEntry = value; }
		}

		public SystemEntry TargetObject
		{
			get { return this.targetSystemEntry; }
			set { this.targetSystemEntry = value; }
		}

		public Request OperationRequest
		{
			get { return this.operationRequest; }
			set { this.operationRequest = value; }
		}

		/// <summary>
		/// The request that writes back to the source object what the operation produced, or
		/// null.
		/// </summary>
		public Request BackSyncRequest
		{
			get { return this.backSyncRequest; }
			set { this.backSyncRequest = value; }
		}
	}
}
