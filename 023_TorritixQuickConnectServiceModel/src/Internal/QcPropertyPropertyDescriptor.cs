/*
 * Tags a property name as a descriptor whose source is Property.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class QcPropertyPropertyDescriptor : QcPropertyDescriptor{
		public QcPropertyPropertyDescriptor(string propertyName) : base(propertyName, QcPropertySource.Property)
		{
		}
	}
}
