/*
 * Data contract that holds run statistics for imported objects; it computes nothing, and its
 * properties only store and return the values they are given.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class ImportedObjectsStats
	{
		/// <summary>
		/// Serialization goes through these private fields, whose names become the contract member
		/// names, so renaming a field changes the serialized form.
		/// </summary>
		[DataMember]
		private int _meanValue;

		[DataMember]
		private int _maximumValue;

		[DataMember]
		private int _lastValue;

		[DataMember]
		private int _executionsCount;

		[DataMember]
		private DateTime? _lastRunDate;

		public int MeanValue
		{
			get
			{
				return _meanValue;
			}
			set
			{
				_meanValue = value;
			}
		}

		public int MaximumValue
		{
			get
			{
				return _maximumValue;
			}
			set
			{
				_maximumValue = value;
			}
		}

		public int LastValue
		{
			get
			{
				return _lastValue;
			}
			set
			{
				_lastValue = value;
			}
		}

		public int ExecutionsCount
		{
			get
			{
				return _executionsCount;
			}
			set
			{
				_executionsCount = value;
			}
		}

		public DateTime? LastRunDate
		{
			get
			{
				return _lastRunDate;
			}
			set
			{
				_lastRunDate = value;
			}
		}
	}
}
