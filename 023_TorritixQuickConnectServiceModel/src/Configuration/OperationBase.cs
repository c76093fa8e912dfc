using System;
using System.Runtime.Serialization;

using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Mutable base for synchronization operations. The private fields are the data members, so
	/// their names form the contract.
	/// </summary>
	[DataContract]
	public class OperationBase : IOperation
	{
		/// <summary>
		/// The initializer runs only for new instances. Deserialization skips it, so a missing
		/// member leaves default(OperationType) rather than Unknown.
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

		public Request BackSyncRequest
		{
			get { return this.backSyncRequest; }
			set { this.backSyncRequest = value; }
		}
	}
}
