/*
 * Abstract serializable key that identifies a counter by its counter type. The KnownType
 * attributes let the data contract serializer accept the two subclasses where this base type is
 * declared. Each subclass defines its own equality.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[KnownType(typeof(OperationsCounterDescriptor))]
	[KnownType(typeof(ObjectsCounterDescriptor))]
	[DataContract]
	public abstract class CounterDescriptor : IEquatable<CounterDescriptor>
	{
		[DataMember]
		private readonly QcCounterType counterType;

		public QcCounterType CounterType
		{
			get { return counterType; }
		}

		public CounterDescriptor(QcCounterType counterType)
		{
			this.counterType = counterType;
		}

		#region IEquatable<CounterDescriptor> Members

		public abstract bool Equals(CounterDescriptor other);

		#endregion
	}
}
