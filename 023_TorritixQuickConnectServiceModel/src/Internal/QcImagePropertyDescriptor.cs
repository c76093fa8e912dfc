/*
 * Descriptor with source Image that, unlike the base default, is marked not searchable.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class QcImagePropertyDescriptor : QcPropertyDescriptor{
		public QcImagePropertyDescriptor(string propertyName) : base(propertyName, QcPropertySource.Image)
		{
			IsSearchable = false;
		}
	}
}
