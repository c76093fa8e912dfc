/*
 * Describes a mapping between two connections, one side being the source and the other the target.
 * It pairs each connection id with a system entry. The Object property lets callers fetch the
 * entry for a given connection id without knowing which side that id is on.
 */
using System;
using System.Runtime.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class MappingOperationBase : IMappingOperation
	{
		[DataMember]
		private QcMappingType mappingType;

		[DataMember]
		private SystemEntry sourceSystemEntry;

		[DataMember]
		private SystemEntry targetSystemEntry;

		[DataMember]
		readonly Guid sourceConnectionId;

		[DataMember]
		readonly Guid targetConnectionId;

		/// <summary>
		/// Not a data member, so the accessor is never serialized. It stays null after
		/// deserialization until Object is first read.
		/// </summary>
		private ISystemEntryAccessor systemEntryAccessor;

		public MappingOperationBase(Guid asSourceConnectionId, Guid asTargetConnectionId)
		{
			sourceConnectionId = asSourceConnectionId;
			targetConnectionId = asTargetConnectionId;
		}

		#region IMappingOperation Members

		public Guid Connection1Id
		{
			get { return sourceConnectionId; }
		}

		public Guid Connection2Id
		{
			get { return targetConnectionId; }
		}

		public ISystemEntryAccessor Object
		{
			get
			{
				if (systemEntryAccessor == null)
				{
					// Created lazily and then reused. It reads the parent's fields on every
					// lookup, so it sees later changes to SourceObject and TargetObject.
					systemEntryAccessor = new SystemEntryAccessor(this);
				}
				return systemEntryAccessor;
			}
		}

		public QcMappingType MappingType
		{
			get { return mappingType; }
			set { mappingType = value; }
		}

		public SystemEntry SourceObject
		{
			get { return sourceSystemEntry; }
			set { sourceSystemEntry = value; }
		}

		public SystemEntry TargetObject
		{
			get { return targetSystemEntry; }
			set { targetSystemEntry = value; }
		}

		#endregion

		private class SystemEntryAccessor : ISystemEntryAccessor
		{
			private readonly MappingOperationBase parent;

			public SystemEntryAccessor(MappingOperationBase parent)
			{
				this.parent = parent;
			}

			public SystemEntry this[Guid connectionId]
			{
				get
				{
					// The source id is checked first. If both ids are equal, for example both X,
					// this[X] always returns the source entry.
					if (parent.sourceConnectionId == connectionId)
					{
						return parent.sourceSystemEntry;
					}
					else if (parent.targetConnectionId == connectionId)
					{
						return parent.targetSystemEntry;
					}

					// An id that matches neither connection is rejected rather than mapped to
					// null.
					throw new ArgumentOutOfRangeException("connectionId");
				}
			}
		}
	}
}
