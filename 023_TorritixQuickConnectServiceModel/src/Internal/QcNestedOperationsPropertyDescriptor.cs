/*
 * Descriptor with source NestedOperations whose PropertyName holds the cookie, while
 * PropertyDisplayName returns a separately serialized display name.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class QcNestedOperationsPropertyDescriptor : QcPropertyDescriptor{
		[DataMember]
		private readonly string displayName;

		public QcNestedOperationsPropertyDescriptor(string cookie, string displayName) : base(cookie, QcPropertySource.NestedOperations)
		{
			this.displayName = displayName;
		}

		public override string PropertyDisplayName { get {
			return this.displayName; } }
	}
}
