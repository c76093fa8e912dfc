/*
 * Serializable query filter for operation results. It narrows results by connection, side, object
 * type, a date range and property filters.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class OperationResultsQueryFilter
	{
		[DataMember]
		public Guid ConnectionId { get; set; }

		[DataMember]
		public bool QueryBySourceSide { get; set; }

		[DataMember]
		public string ObjectType { get; set; }

		[DataMember]
		public DateTime FromDate { get; set; }

		[DataMember]
		public DateTime ToDate { get; set; }

		[DataMember]
		public OperationPropertyFilter[] Filter { get; set; }
	}
}
