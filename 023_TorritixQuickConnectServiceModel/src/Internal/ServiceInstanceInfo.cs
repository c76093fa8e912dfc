using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// A simple DTO to contain unique ID of the service as it exist in the database and machine name where it was found
	/// </summary>
	[DataContract]
	public class ServiceInstanceInfo
	{
		/// <summary>
		/// Unique ID of this service instance
		/// </summary>
		[DataMember]
		private Guid serviceId;
		/// <summary>
		/// Name of the machine
		/// </summary>
		[DataMember]
		public string computerName;
		/// <summary>
		/// Version number of the service. Such as 3.0.0.0.
		/// </summary>
		[DataMember]
		public string serviceVersion;

		/// <summary>
		/// Unique ID of this service instance
		/// </summary>
		public Guid ServiceId
		{
			get { return serviceId; }
			set { serviceId = value; }
		}
		/// <summary>
		/// Name of the machine
		/// </summary>
		public string ComputerName
		{
			get { return computerName; }
			set { computerName = value; }
		}
		/// <summary>
		/// Version number of the service. Such as 3.0.0.0.
		/// </summary>
		public string ServiceVersion
		{
			get { return serviceVersion; }
			set { serviceVersion = value; }
		}
	}
}
