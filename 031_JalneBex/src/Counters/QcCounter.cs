/*
 * Holds one counter's state: the descriptor that identifies it, an integer value and two flags.
 * The descriptor is readonly while the value and flags have setters, so a counter keeps its
 * identity as it is updated. The constructors chain, each adding one more field to the previous
 * overload.
 */
using System.Runtime.Serialization;

namespace JalneBex.Counters
{
    [DataContract]
    public class QcCounter : IQcCounter
    {
        [DataMember]
        private readonly CounterDescriptor descriptor;
        /// <summary>
        /// Field initializers do not run when DataContractSerializer creates the object, so
        /// deserialized values come from the stream.
        /// </summary>
        [DataMember]
        private int counterValue = 0;
        [DataMember]
        private bool isCompleted = false;
        [DataMember]
        private bool isCounterResultsAvailable = false;

        public QcCounter(CounterDescriptor descriptor)
        {
            this.descriptor = descriptor;
        }

        public QcCounter(CounterDescriptor descriptor, int counterValue)
            : this(descriptor)
        {
            this.counterValue = counterValue;
        }

        public QcCounter(CounterDescriptor descriptor, int counterValue, bool isCompleted)
            : this(descriptor, counterValue)
        {
            this.isCompleted = isCompleted;
        }

		public QcCounter(CounterDescriptor descriptor, int counterValue, bool isCompleted, bool isCounterResultsAvailable)
			: this(descriptor, counterValue, isCompleted)
		{
			this.isCounterResultsAvailable = isCounterResultsAvailable;
		}

        #region IQcCounter Members

        public  CounterDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public int Value
        {
            get { return counterValue; }
            set { counterValue = value; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
            set { isCompleted = value; }
        }

		public bool IsCounterResultsAvailable
		{
			get { return isCounterResultsAvailable; }
			set { isCounterResultsAvailable = value; }
		}
        #endregion
    }
}
