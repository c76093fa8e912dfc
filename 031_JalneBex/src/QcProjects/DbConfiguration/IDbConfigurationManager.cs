/*
 * Manages configuration databases: it checks for them, creates and drops them, fills in their
 * initial content, and keeps the records of service instances with their encrypted shared keys and
 * key hash. Members taking a DbConfig address the database it describes. The Guid-only members
 * take no DbConfig, so they act on a database the implementation already holds.
 */
using System.Data.SqlClient;
using JalneBex.ServiceModel.DataContracts.ServiceDb;
using System;

namespace JalneBex.QcProjects.DbConfiguration
{
	public interface IDbConfigurationManager
	{
		long CurrentDbVersion { get; }

		bool IsDbExists(DbConfig dbConfig);
		void CreateDb(DbConfig dbConfig);
		void DropDb(DbConfig dbConfig);

		void CreateDbContent(DbConfig configurationDbConfig, DbConfig executionDbConfig, Guid replicationGroupId,
			ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash);

		/// <summary>
		/// Try pattern: the bool reports success and the version arrives through the out parameter,
		/// which can be compared with CurrentDbVersion.
		/// </summary>
		bool TryGetDbVersion(DbConfig dbConfig, out long dbVersion);
		string GetSharedKeyHash(DbConfig dbConfig);

		void SetServiceInstance(DbConfig dbConfig, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey);
		void DeleteAllAndSetThisServiceInstance(DbConfig dbConfig, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash);

		void DeleteServiceInstance(DbConfig dbConfig, Guid serviceInstanceId);
		Guid GetReplicationGroupId();
		ServiceInstanceInfo GetServiceInstanceById(Guid serviceInstanceId);
		
		ServiceInstanceInfo[] GetServiceInstances();
		void DeleteServiceInstance(Guid serviceInstanceId);

		string GetSharedKeyForServiceInstance(Guid serviceInstanceId);
		void SetSharedKeyForServiceInstance(Guid serviceInstanceId, string encryptedSharedKey);
		void ClearSharedKeyForServiceInstance(Guid serviceInstanceId);
	}
}
