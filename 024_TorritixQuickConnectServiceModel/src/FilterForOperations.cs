/*
 * Carries an object count and up to three Hashtable filters to
 * CreateSyncHistoryWorkflowStepCounterOperationsChannel. The shorter constructors chain to the
 * full one and fill each filter they leave out with null.
 */
using System.Collections;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [DataContract]
    public class FilterForOperations
    {
        public FilterForOperations(int numberOfObjects, Hashtable srcFilter, Hashtable dstFilter, Hashtable requestFilter)
        {
            NumberOfObjects = numberOfObjects;
            SrcFilter = srcFilter;
            DstFilter = dstFilter;
            RequestFilter = requestFilter;
        }

        /// <summary>
        /// For example, FilterForOperations(10, src) ends up with NumberOfObjects 10, SrcFilter
        /// src, and both DstFilter and RequestFilter null.
        /// </summary>
        public FilterForOperations(int numberOfObjects, Hashtable srcFilter, Hashtable dstFilter)
            : this(numberOfObjects, srcFilter, dstFilter, null)
        {
        }

        public FilterForOperations(int numberOfObjects, Hashtable srcFilter)
            : this(numberOfObjects, srcFilter, null, null)
        {
        }

        public FilterForOperations(int numberOfObjects)
            : this(numberOfObjects, null, null, null)
        {
        }

        /// <summary>
        /// The setters are private, so only the constructors or the data contract serializer assign
        /// these values.
        /// </summary>
        [DataMember]
        public int NumberOfObjects { get; private set; }

        [DataMember]
        public Hashtable SrcFilter { get; private set;  }

        [DataMember]
        public Hashtable DstFilter { get; private set;  }

        [DataMember]
        public Hashtable RequestFilter { get; private set; }
    }
}
