// ReSharper disable once CheckNamespace

using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Pairs a property filter with the operation side it applies to; neither can change after
    /// construction.
    /// </summary>
    [DataContract]
    public class OperationPropertyFilter
    {
        public OperationPropertyFilter(PropertyFilter filter, OperationSide filteredSide)
        {
            this.filter = filter;
            this.filteredSide = filteredSide;
        }


        public PropertyFilter Filter
        {
            get { return filter; }
        }

        public OperationSide FilteredSide
        {
            get { return filteredSide; }
        }

        #region Data Members

        /// <summary>
        /// The data contract serializes these private fields directly and fills them on
        /// deserialization without running the constructor.
        /// </summary>
        [DataMember]
        private PropertyFilter filter;

        [DataMember]
        private OperationSide filteredSide;

        #endregion
    }
}
