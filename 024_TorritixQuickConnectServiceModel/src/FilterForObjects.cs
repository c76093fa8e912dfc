/*
 * Wraps one Hashtable of entry criteria into a data contract that CreateObjectsChannel accepts.
 */
using System.Collections;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [DataContract]
    public class FilterForObjects
    {
        public FilterForObjects(Hashtable entryFilter)
        {
            EntryFilter = entryFilter;
        }

        [DataMember]
        public Hashtable EntryFilter { get; private set; }
    }
}
