using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// Stores entry about object which corresponding password was changed 
	/// </summary>
	[DataContract]
	public class ChangePasswordEntry
	{
		/// <summary>
		/// UTC time of changing the password
		/// </summary>
		[DataMember]
		public DateTime UtcTime;

		/// <summary>
		/// Object id
		/// </summary>
		[DataMember]
		public string Id;

		/// <summary>
		/// Object  type
		/// </summary>
		[DataMember]
		public string ObjectType;

		/// <summary>
		/// Set new password for object
		/// </summary>
		[DataMember]
		public string Password;
	}
}
