/*
 * Mutable counter that pairs a fixed descriptor with a value and two flags: completed, and results
 * available. The constructors chain, and each overload sets one more field on top of the previous
 * one. Fields left out of a constructor default to 0 and false. Because the descriptor is
 * readonly, a counter's key in QcCounterCollection stays fixed while Value and the flags change in
 * place.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class QcCounterImpl : IQcCounter
    {
        #region Fields

        /// <summary>
        /// Serves as the collection key through QcCounterCollection.GetKeyForItem, and no setter
        /// exists.
        /// </summary>
        [DataMember]
        private readonly CounterDescriptor descriptor;

        [DataMember]
        private int counterValue;

        [DataMember]
        private bool isCompleted;

        [DataMember]
        private bool isCounterResultsAvailable;

        #endregion

        #region Constructors

        public QcCounterImpl(CounterDescriptor descriptor)
        {
            this.descriptor = descriptor;
        }

        public QcCounterImpl(CounterDescriptor descriptor, int counterValue) :
            this(descriptor)
        {
            this.counterValue = counterValue;
        }

        public QcCounterImpl(CounterDescriptor descriptor, int counterValue, bool isCompleted) : 
            this(descriptor, counterValue)
        {
            this.isCompleted = isCompleted;
        }

        public QcCounterImpl(CounterDescriptor descriptor, int counterValue, bool isCompleted, bool isCounterResultsAvailable) :
            this(descriptor, counterValue, isCompleted)
        {
            this.isCounterResultsAvailable = isCounterResultsAvailable;
        }
        #endregion

        #region QConnect Members

        public CounterDescriptor Descriptor
        {
            get { return descriptor; }
        }

        /// <summary>
        /// Changing Value never moves the counter to a different key, and no range is enforced, so
        /// negative values are kept.
        /// </summary>
        public int Value { get { return counterValue; } set { counterValue = value; } }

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
