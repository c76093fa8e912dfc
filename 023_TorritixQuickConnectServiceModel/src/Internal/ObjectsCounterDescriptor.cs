/*
 * Counter key that combines a counter type with a connection id, used for counters kept separately
 * per connection.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class ObjectsCounterDescriptor : CounterDescriptor
	{
		[DataMember]
		private readonly Guid connectionId;

		public Guid ConnectionId
		{
			get { return connectionId; }
		}

		public ObjectsCounterDescriptor(QcCounterType counterType, Guid connectionId) :
			base(counterType)
		{
			this.connectionId = connectionId;
		}

		public override bool Equals(CounterDescriptor other)
		{
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// A descriptor of any other subclass is never equal, even if it has the same counter
			// type.
			var o = other as ObjectsCounterDescriptor;
			if (o == null)
			{
				return false;
			}

			return CounterType == o.CounterType && connectionId == o.connectionId;
		}

		public override int GetHashCode()
		{
			// Sums both hashes, so descriptors that are equal by Equals always hash the same. This
			// keeps keyed lookups in QcCounterCollection consistent.
			return CounterType.GetHashCode() + connectionId.GetHashCode();
		}
	}
}
