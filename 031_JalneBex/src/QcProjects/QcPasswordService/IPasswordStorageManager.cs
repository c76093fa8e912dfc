/*
 * Stores password synchronization data: incoming input records, per-target-connection operations
 * in new and failed states, synchronization rules, and operation history. Pending work is handed
 * out through processor objects obtained for a service id; these processors are IDisposable and
 * carry their own Commit. Counts come back as long, and connection lists come back as IList<Guid>.
 */
using System;
using System.Collections.Generic;
using JalneBex.Common.Operations;
using JalneBex.PasswordService.Entries;
using JalneBex.ServiceModel;
using JalneBex.Common.Configuration ;

namespace JalneBex.QcProjects.QcPasswordService
{
	public interface IPasswordStorageManager
	{
		//input records
		IInputRecordProcessor GetPendingInputRecordProcessor(Guid serviceId);
		/// <summary>
		/// Returns a processor for a new operation of the given target connection; the failed
		/// variant below has the same shape.
		/// </summary>
		IOperationProcessor GetPendingNewOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId);
		IOperationProcessor GetPendingFailedOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId);
		void SaveInputRecord(InputRecord inputRecord);
		IEnumerable<InputRecord> GetInputRecords();
		long GetOperationsForTargetConnectionCount(Guid targetConnectionId);
		long GetNewOperationsForTargetConnectionCount(Guid targetConnectionId);
		long GetFailedOperationsForTargetConnectionCount(Guid targetConnectionId);
		IList<Guid> GetConnectionsRequiresNewOperation();
		IList<Guid> GetConnectionsRequiresFailedOperation();

		void SaveConfigurationEntry(PasswordSynchronizationRule rule);
		IEnumerable<PasswordSynchronizationRule> GetConfigurationEntries();
		void DeleteConfigurationEntry(Guid ruleId);


		// history 
		IEnumerable<IOperationResult<IOperation>> FindHistoryEntriesForSourceConnection(Guid connectionId, string objectType,
			DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber);
		/// <summary>
		/// Takes the same arguments as the source variant: an object type, a date range, property
		/// filters, and topNumber bounding how many entries return.
		/// </summary>
		IEnumerable<IOperationResult<IOperation>> FindHistoryEntriesForTargetConnection(Guid connectionId, string objectType,
			DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber);

		// maintenance
		void ClearHistory();
		/// <summary>
		/// The overload taking a date starts clearing from that point; the one above takes no
		/// bound.
		/// </summary>
		void ClearHistory(DateTime clearStartDate);

		void SaveOperationHistory(PasswordOperationHistoryEntry operation);
	}
}
