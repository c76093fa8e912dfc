/*
 * Identifies a counter by its kind and, for object counters, by the connection it belongs to.
 * CounterDescriptor holds the QcCounterType shared by both subclasses. ObjectsCounterDescriptor
 * adds a connection Guid, while OperationsCounterDescriptor is identified by its type alone. Each
 * subclass supplies its own Equals and GetHashCode, so two descriptors match only when they are
 * the same subclass with equal fields.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.Counters
{
    
    /// <summary>
    /// The KnownType attributes let DataContractSerializer restore the concrete subclass when a
    /// descriptor travels through a CounterDescriptor-typed member, such as the descriptor field of
    /// QcCounter.
    /// </summary>
    [KnownType(typeof(ObjectsCounterDescriptor))]
    [KnownType(typeof(OperationsCounterDescriptor))]
    [DataContract]
    public abstract class CounterDescriptor : IEquatable<CounterDescriptor>
    {
        [DataMember]
        private readonly QcCounterType counterType;

        /// <summary>
        /// Abstract so that each subclass decides which fields count toward equality.
        /// </summary>
        public abstract bool Equals(CounterDescriptor other);

        public CounterDescriptor(QcCounterType counterType)
        {
            this.counterType = counterType;
        }

        public QcCounterType CounterType
        {
            get { return counterType; }
        }
    }

    [DataContract]
    public class ObjectsCounterDescriptor : CounterDescriptor
    {
        [DataMember]
        private readonly Guid connectionId;

        public ObjectsCounterDescriptor(QcCounterType counterType, Guid connectionId)
            : base(counterType)
        {
            this.connectionId = connectionId;
        }

        public Guid ConnectionId
        {
            get { return connectionId; }
        }


        public override bool Equals(CounterDescriptor other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            ObjectsCounterDescriptor ocd = other as ObjectsCounterDescriptor;
            if (ocd == null)
            {
                return false;
            }
            // An operations descriptor with the same CounterType is not equal here, because the
            // cast above yields null for it.
            return CounterType == ocd.CounterType && connectionId == ocd.connectionId;
        }

        public override int GetHashCode()
        {
            // Sum of the two hash codes; it agrees with Equals, since equal descriptors have equal
            // type and connection id.
            return CounterType.GetHashCode() + connectionId.GetHashCode();
        }
    }

    [DataContract]
    public class OperationsCounterDescriptor : CounterDescriptor
    {
        public OperationsCounterDescriptor(QcCounterType counterType)
            : base(counterType)
        {
        }

        public override bool Equals(CounterDescriptor other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            OperationsCounterDescriptor ocd = other as OperationsCounterDescriptor;
            if (ocd == null)
            {
                return false;
            }
            // No connection id is involved, so all operations descriptors of one CounterType are
            // equal.
            return CounterType == ocd.CounterType;
        }

        public override int GetHashCode()
        {
            return CounterType.GetHashCode();
        }
    }
}
