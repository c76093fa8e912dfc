using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Set of filter conditions for the connection object
    ///</summary>
    [DataContract]
    public class QcEntryFilter
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive comparison.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> dict = new Dictionary<string, string>();
        
        /// <summary>
        /// Gets or sets filter value for attribute
        /// </summary>
        /// <param name="attrName">Attribute name to get filter value for</param>
        /// <returns></returns>
        public string this[string attrName]
        {
            get
            {
                // Reading an attribute that was never set throws KeyNotFoundException instead of
                // returning null.
                return dict[attrName];
            }

            set
            {
                // Setting the same attribute again replaces the earlier value; a null value is
                // stored as an entry.
                dict[attrName]= value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the object to filter.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the path of the object to filter.
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the parent path of the object to filter.
        /// </summary>
        [DataMember]
        public string ParentPath { get; set; }

        /// <summary>
        /// Gets the enumeration of attributes for filtering names.
        /// </summary>
        public IEnumerable<string> AttributesForFilteringNames
        {
            get
            {
                return dict.Keys;
            }
        }

        /// <summary>
        /// Counts number of filters
        /// </summary>
        public int Count
        {
            // Counts only attribute conditions; Name, Path and ParentPath are not included.
            get { return dict.Count; }
        }

    }
}
