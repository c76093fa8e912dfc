using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Property descriptor that identifies parent QcObject
	/// </summary>
	[DataContract]
	public class QcParentObjectPropertyDescriptor : QcPropertyDescriptor{
		/// <summary>
		/// The name is stored with the ParentObject source.
		/// </summary>
		public QcParentObjectPropertyDescriptor(string propertyName) : base(propertyName, QcPropertySource.ParentObject)
		{
		}
	}
}
