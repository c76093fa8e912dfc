using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
	/// <summary>
	/// Provides password storage services
	/// </summary>
	public interface IPasswordStorageManager
	{
		/// <summary>
		/// return the pending operation for the input record.
		/// </summary>
		IInputRecordProcessor GetPendingInputRecordProcessor(Guid serviceId);

		/// <summary>
		/// return the pending operation for the target connection.
		/// </summary>
		IOperationProcessor GetPendingNewOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId);

		/// <summary>
		/// return the pending operation for the target connection.
		/// </summary>
		IOperationProcessor GetPendingFailedOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId);

		/// <summary>
		/// Saves the input record.
		/// </summary>
		/// <param name="inputRecord">The input record.</param>
		void SaveInputRecord(InputRecord inputRecord);

		/// <summary>
		/// Gets the input records.
		/// </summary>
		IEnumerable<InputRecord> GetInputRecords();

		/// <summary>
		/// Get operations count for target connection.
		/// </summary>
		long GetOperationsForTargetConnectionCount(Guid targetConnectionId);

		/// <summary>
		/// Get operations count for target connection.
		/// </summary>
		/// <param name="targetConnectionId"> </param>
		long GetNewOperationsForTargetConnectionCount(Guid targetConnectionId);

		/// <summary>
		/// Get failed operations count for target connection.
		/// </summary>
		/// <param name="targetConnectionId"> </param>
		/// <returns></returns>
		long GetFailedOperationsForTargetConnectionCount(Guid targetConnectionId);

		/// <summary>
		/// Gets the connections requires new operation.
		/// </summary>
		/// <returns></returns>
		IList<Guid> GetConnectionsRequiresNewOperation();

		/// <summary>
		/// Gets the connections requires new operation.
		/// </summary>
		/// <returns></returns>
		IList<Guid> GetConnectionsRequiresFailedOperation();

		/// <summary>
		/// Saves the configuration entry.
		/// </summary>
		/// <param name="rule">The rule.</param>
		void SaveConfigurationEntry(PasswordSynchronizationRule rule);

		/// <summary>
		/// Gets the configuration entries.
		/// </summary>
		/// <returns></returns>
		IEnumerable<PasswordSynchronizationRule> GetConfigurationEntries();

		/// <summary>
		/// Deletes the configuration entry.
		/// </summary>
		/// <param name="ruleId">The rule id.</param>
		void DeleteConfigurationEntry(Guid ruleId);
	}
}
