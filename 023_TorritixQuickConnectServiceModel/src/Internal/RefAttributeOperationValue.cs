/*
 * Serializable value for a reference attribute change. It holds the referenced system entry, the
 * entry it replaces, and the attribute operation to apply. All three are plain read-write data
 * members.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class RefAttributeOperationValue : IRefAttributeOperationValue
	{
		[DataMember]
		private SystemEntry systemEntry;

		[DataMember]
		private SystemEntry replacedSystemEntry;

		[DataMember]
		private QcAttributeOperation operation;

		public SystemEntry ValueSystemEntry
		{
			get { return systemEntry; }
			set { systemEntry = value; }
		}

		public SystemEntry ReplacedValueSystemEntry
		{
			get { return replacedSystemEntry; }
			set { replacedSystemEntry = value; }
		}

		public QcAttributeOperation AttributeOperation
		{
			get { return operation; }
			set { operation = value; }
		}
	}
}
