using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Property filter for filtering operations and applying a filter against the object attributes
	/// </summary>
	[DataContract]
	public class PropertyFilter
	{
		/// <summary>
		/// Both fields are set only in the constructor; they are data members so the filter
		/// survives WCF transfer.
		/// </summary>
		[DataMember]
		private QcPropertyDescriptor propertyDescriptor;
		[DataMember]
		private string filterValue;

		/// <summary>
		/// Constructs the new property filter
		/// </summary>
		/// <param name="propertyDescriptor">QcPropertyDescriptor instance placed to appropriate connector filter section</param>
		/// <param name="filterValue">Exact string value used for filtering the operations. The value should 
		/// be passed in human readable format. For example if the object attribute is a reference property
		/// a caller should pass the distinguished name of a target object, not its identifier.</param>
		public PropertyFilter(QcPropertyDescriptor propertyDescriptor, string filterValue)
		{
			this.propertyDescriptor = propertyDescriptor;
			this.filterValue = filterValue;
		}

		/// <summary>Value used for filtering</summary>
		public string FilterValue
		{
			get { return filterValue; }
		}

		/// <summary>PropertyDescriptor from connector filter metadata section where the filter is defined and which is used to identify an attribute during filtering</summary>
		public QcPropertyDescriptor PropertyDescriptor
		{
			get { return propertyDescriptor; }
		}
	}
}
