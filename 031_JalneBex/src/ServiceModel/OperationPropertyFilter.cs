/*
 * Pairs a property filter with the operation side it applies to, as an immutable data contract.
 * Its private fields, not its read-only properties, are what gets serialized.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace JalneBex.ServiceModel
{
    [DataContract]
    public class OperationPropertyFilter
    {
        [DataMember]
        private PropertyFilter filter;
        [DataMember]
        private OperationSide filteredSide;

        public OperationPropertyFilter(PropertyFilter filter, OperationSide filteredSide)
        {
            this.filter = filter;
            this.filteredSide = filteredSide;
        }

        public PropertyFilter Filter { get { return this.filter; } }

        public OperationSide FilteredSide { get { return this.filteredSide; } }
    }
}
