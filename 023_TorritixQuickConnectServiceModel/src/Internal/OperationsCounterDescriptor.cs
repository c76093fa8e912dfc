/*
 * Counter key identified by counter type alone, for counters that are not tied to a connection.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class OperationsCounterDescriptor : CounterDescriptor
	{
		public OperationsCounterDescriptor(QcCounterType counterType) :
			base(counterType)
		{
		}

		public override bool Equals(CounterDescriptor other)
		{
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// An ObjectsCounterDescriptor never equals this, even when its CounterType matches.
			var o = other as OperationsCounterDescriptor;
			if (o == null)
			{
				return false;
			}

			return CounterType == o.CounterType;
		}

		public override int GetHashCode()
		{
			// Matches Equals, which compares only CounterType.
			return CounterType.GetHashCode();
		}
	}
}
