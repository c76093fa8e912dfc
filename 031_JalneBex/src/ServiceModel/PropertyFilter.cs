/*
 * Pairs a property descriptor with the value to filter that property by; both are set once in the
 * constructor, only read afterwards, and serialized as data members.
 */
using System.Runtime.Serialization;


namespace JalneBex.ServiceModel
{
	/// <summary>
	///  Defines filter on one property.
	/// </summary>
    [DataContract]
    public class PropertyFilter
    {
        [DataMember]
        private QcPropertyDescriptor propertyDescriptor;

        [DataMember]
        private string filterValue;

        public PropertyFilter(QcPropertyDescriptor propertyDescriptor, string filterValue)
        {
            this.propertyDescriptor = propertyDescriptor;
            this.filterValue = filterValue;
        }

        public string FilterValue
        {
            get { return filterValue; }
        }

        public QcPropertyDescriptor PropertyDescriptor
        {
            get { return propertyDescriptor; }
        }
    }

}
