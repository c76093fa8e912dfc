using Torritix.QuickConnect.ServiceModel.Internal;
using System;

namespace Torritix.QuickConnect.QcProjects.DbConfiguration
{
	/// <summary>
	/// Supports the stored procedure versioning mechanism
	/// </summary>
	public interface IDbConfigurationManager
	{
		/// <summary>
		/// Gets the current database version.
		/// </summary>
		/// <value>
		/// The current database version.
		/// </value>
		long CurrentDbVersion { get; }

		/// <summary>
		/// Determines whether the specified database exists.
		/// </summary>
		/// <param name="dbConfig">The database config.</param>
		/// <returns>
		///   <c>true</c> if the specified database exists; otherwise, <c>false</c>.
		/// </returns>
		bool IsDbExists(DbConfig dbConfig);

		/// <summary>
		/// Creates the database.
		/// </summary>
		/// <param name="dbConfig">The database config.</param>
		void CreateDb(DbConfig dbConfig);

		/// <summary>
		/// Drops the db.
		/// </summary>
		/// <param name="dbConfig">The database config.</param>
		void DropDb(DbConfig dbConfig);

		/// <summary>
		/// Creates all the content of the Db.
		/// </summary>
		/// <param name="configurationDbConfig">The configuration database config.</param>
		/// <param name="executionDbConfig">The execution database config.</param>
		/// <param name="replicationGroupId">The replication group id.</param>
		/// <param name="serviceInstanceInfo">The service instance info.</param>
		/// <param name="encryptedSharedKey">The encrtypted shared key for the created service.</param>
		void CreateDbContent(DbConfig configurationDbConfig, DbConfig executionDbConfig, 
					Guid replicationGroupId, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash);

		/// <summary>
		/// Tries to get the database version.
		/// </summary>
		/// <param name="dbConfig">The database config.</param>
		/// <param name="dbVersion">The database version.</param>
		/// <returns><c>true</c> if the specified database exists; otherwise, <c>false</c>.</returns>
		bool TryGetDbVersion(DbConfig dbConfig, out long dbVersion);

		/// <summary>
		/// Gets the shared key hash for the db.
		/// </summary>
		/// <param name="dbConfig">The database configuration.</param>
		/// <returns>The shared key hash</returns>
		string GetSharedKeyHash(DbConfig dbConfig);

		/// <summary>
		/// Sets the service instance.
		/// </summary>
		/// <param name="dbConfig">The database config.</param>
		/// <param name="serviceInstanceInfo">The service instance info.</param>
		/// <param name="encryptedSharedKey">The encrypted shared key, for the service instance.</param>
		void SetServiceInstance(DbConfig dbConfig, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey);

		/// <summary>
		/// Deletes all the exists service instances where its not the specified service instance and then sets the service instance info row.
		/// </summary>
		/// <param name="dbConfig">The database config.</param>
		/// <param name="serviceInstanceInfo">The service instance info.</param>
		/// <param name="encryptedSharedKey">The encrypted shared key or the service instance.</param>
		/// <param name="sharedKeyHash">The shared key hash.</param>
		void DeleteAllAndSetThisServiceInstance(DbConfig dbConfig, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash);

		/// <summary>
		/// Deletes the service instance and all of its data.
		/// </summary>
		/// <param name="dbConfig">The database config.</param>
		/// <param name="serviceInstanceId">The service instance id.</param>
		void DeleteServiceInstance(DbConfig dbConfig, Guid serviceInstanceId);

		/// <summary>
		/// Gets the replication group id.
		/// </summary>
		/// <returns>The replication group id, that from the database</returns>
		Guid GetReplicationGroupId();

		/// <summary>
		/// Deletes the service instance and all of it related data by its instance id.
		/// </summary>
		/// <param name="serviceInstanceId">The id of the service instance to delete.</param>
		void DeleteServiceInstance(Guid serviceInstanceId);

		/// <summary>
		/// Gets the service instance by id.
		/// </summary>
		/// <param name="serviceInstanceId">The service instance id.</param>
		/// <returns>The service instance by the given id</returns>
		ServiceInstanceInfo GetServiceInstanceById(Guid serviceInstanceId);

		/// <summary>
		/// Gets all the service instances.
		/// </summary>
		/// <returns>All the exists service instances</returns>
		ServiceInstanceInfo[] GetServiceInstances();

		/// <summary>
		/// Gets the shared key for service instance.
		/// </summary>
		/// <param name="serviceInstanceId">The service instance id.</param>
		/// <returns>The encrypted shared key</returns>
		string GetSharedKeyForServiceInstance(Guid serviceInstanceId);

		/// <summary>
		/// Sets the shared key for service instance.
		/// </summary>
		/// <param name="serviceInstanceId">The service instance id.</param>
		/// <param name="encryptedSharedKey">The encrypted shared key.</param>
		void SetSharedKeyForServiceInstance(Guid serviceInstanceId, string encryptedSharedKey);

		/// <summary>
		/// Clear shared key for service instance.
		/// </summary>
		/// <param name="serviceInstanceId">The service instance id.</param>
		void ClearSharedKeyForServiceInstance(Guid serviceInstanceId);
	}
}
