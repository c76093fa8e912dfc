/*
 * Holds a run count and four time bounds that select workflow runs in the history reader's
 * Create...Channel calls. Each shorter constructor chains to the five-argument one and fills the
 * bounds it leaves out with the widest value.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [DataContract]
    public class FilterForRuns
    {
        /// <summary>
        /// Unset "before" bounds become DateTime.MaxValue and unset "after" bounds become
        /// DateTime.MinValue. For example, FilterForRuns(5, t) yields StartedBefore t, StartedAfter
        /// MinValue, EndedBefore MaxValue and EndedAfter MinValue.
        /// </summary>
        public FilterForRuns(int lastN)
            : this(lastN, DateTime.MaxValue, DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue)
        {
        }

        public FilterForRuns(int lastN, DateTime startedBefore)
            : this(lastN, startedBefore, DateTime.MinValue, DateTime.MaxValue, DateTime.MinValue)
        {
        }

        public FilterForRuns(int lastN, DateTime startedBefore, DateTime startedAfter)
            : this(lastN, startedBefore, startedAfter, DateTime.MaxValue, DateTime.MinValue)
        {
        }

        public FilterForRuns(int lastN, DateTime startedBefore, DateTime startedAfter, DateTime endedBefore)
            : this(lastN, startedBefore, startedAfter, endedBefore, DateTime.MinValue)
        {
        }

        public FilterForRuns(int lastN, DateTime startedBefore, DateTime startedAfter, DateTime endedBefore, DateTime endedAfter)
        {
            LastN = lastN;
            StartedBefore = startedBefore;
            StartedAfter = startedAfter;
            EndedBefore = endedBefore;
            EndedAfter = endedAfter;    
        }

        [DataMember]
        public int LastN { get; private set; }

        /// <summary>
        /// The properties are nullable, but every constructor assigns a non-null DateTime, so an
        /// instance built in code never has a null bound.
        /// </summary>
        [DataMember]
        public DateTime? StartedBefore { get; private set; }

        [DataMember]
        public DateTime? StartedAfter { get; private set; }

        [DataMember]
        public DateTime? EndedBefore { get; private set; }

        [DataMember]
        public DateTime? EndedAfter { get; private set; }
    }
}
