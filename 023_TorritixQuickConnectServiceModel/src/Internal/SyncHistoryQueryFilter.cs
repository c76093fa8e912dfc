using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Limits the finished runs the sync history returns: by date range and by the name of the
	/// service that ran them. A null member does not filter.
	/// </summary>
	[DataContract]
	public class SyncHistoryQueryFilter
	{
		[DataMember]
		public DateTime? FromDate { get; set; }

		[DataMember]
		public DateTime? ToDate { get; set; }

		[DataMember]
		public string ServiceNameFilter { get; set; }
	}

	[DataContract]
	public class WorkflowSyncHistoryQueryFilter : SyncHistoryQueryFilter
	{
		[DataMember]
		public string WorkflowNameFilter { get; set; }
	}

	/// <summary>
	/// Mapping runs are also filtered by the names of their two connections and object types.
	/// </summary>
	[DataContract]
	public class MappingSyncHistoryQueryFilter : SyncHistoryQueryFilter
	{
		[DataMember]
		public string Connection1 { get; set; }

		[DataMember]
		public string Connection2 { get; set; }

		[DataMember]
		public string ObjectType1 { get; set; }

		[DataMember]
		public string ObjectType2 { get; set; }

		/// <summary>
		/// Text the run's operation ("Map" or "Unmap", as RunName begins) must contain.
		/// </summary>
		[DataMember]
		public string MappingType { get; set; }
	}
}
