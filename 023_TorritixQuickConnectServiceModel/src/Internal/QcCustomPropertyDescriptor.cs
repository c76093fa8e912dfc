/*
 * Tags a property name as a descriptor whose source is CustomProperty.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class QcCustomPropertyDescriptor : QcPropertyDescriptor{
		public QcCustomPropertyDescriptor(string propertyName) : base(propertyName, QcPropertySource.CustomProperty)
		{
		}
	}
}
