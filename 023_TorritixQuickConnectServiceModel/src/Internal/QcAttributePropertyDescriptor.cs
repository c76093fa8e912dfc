/*
 * Tags an attribute name as a property descriptor whose source is Attribute.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class QcAttributePropertyDescriptor : QcPropertyDescriptor{
		public QcAttributePropertyDescriptor(string attributeName) : base(attributeName, QcPropertySource.Attribute)
		{
		}
	}
}
