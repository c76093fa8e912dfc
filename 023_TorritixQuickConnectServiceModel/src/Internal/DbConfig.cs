/*
 * Serializable set of database connection settings. It holds a database name, a data source, a
 * user id, a clear-text password, an encrypted password as raw bytes, and an integrated-security
 * value stored as an int. Every field, including ClearTextPassword, is a data member and goes over
 * the wire.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[DataContract]
	public class DbConfig
	{
		[DataMember]
		private string database;
		[DataMember]
		private string dataSource;
		[DataMember]
		private string userId;
		[DataMember]
		private string clearTextPassword;
		[DataMember]
		public byte[] EncryptedPassword;
		[DataMember]
		private int integratedSecurity;

		public string Database
		{
			get { return database; }
			set { database = value; }
		}

		public string DataSource
		{
			get { return dataSource; }
			set { dataSource = value; }
		}

		public string UserId
		{
			get { return userId; }
			set { userId = value; }
		}

		public string ClearTextPassword
		{
			get { return clearTextPassword; }
			set { clearTextPassword = value; }
		}

		public int IntegratedSecurity
		{
			get { return integratedSecurity; }
			set { integratedSecurity = value; }
		}
	}
}
