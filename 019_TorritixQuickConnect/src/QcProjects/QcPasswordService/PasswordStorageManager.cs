/*
 * Stores password-change input records, pending password operations and synchronization rules in
 * database tables. Rules go through the configuration connection provider; input records and
 * operations go through the execution provider. Work is claimed inside a transaction under a named
 * exclusive lock. Rows are stamped with a fresh locking guid, the first stamped row is read, and
 * an interlocking count decides whether a processor is handed out with the still-open connection.
 * Count and connection-list queries pick the same isFailed predicate from two flags as the claim
 * path. Saving or deleting a rule raises VersionChanged; saving an input record does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
	/// <summary>
	/// One captured password change: the connection, object type and key value of the changed
	/// object, the new password, the UTC time and the password service id; Id is the row id.
	/// </summary>
	public class InputRecord
	{
		/// <summary>
		/// gets of sets Id of input row
		/// </summary>
		public long Id { get; set; }
		
		/// <summary>
		/// gets or sets time in UTC
		/// </summary>
		public DateTime UtcTime { get; set; }

		/// <summary>
		/// gets or sets connectin where password changed
		/// </summary>
		public Guid ConnectionId { get; set; }

		/// <summary>
		/// gets of sets key attribute value for object in connection where password changed
		/// </summary>
		public string ObjectId { get; set; }

		/// <summary>
		/// gets or sets name of object type where password changed
		/// </summary>
		public string ObjectType { get; set; }

		/// <summary>
		/// Gets or sets new password
		/// </summary>
		public string Password { get; set; }
		/// <summary>
		/// gets or sets password service id
		/// </summary>
		public Guid ServiceId { get; set; }
	}

	

	public class PasswordStorageManager : IPasswordStorageManager, Torritix.QuickConnect.QcProjects.ConfigurationVersioning.IVersioningItem
	{
		const int clearHistoryCommandTimeoutSec = 0;

		/// <summary>
		/// Used only to warn when a claimed record or operation is found to be interlocked.
		/// </summary>
		static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Serves the rules table; each configuration method opens and disposes its own connection
		/// from it.
		/// </summary>
		Torritix.QuickConnect.QcDbConnection.IQcDbConnectionProvider configurationConnectionProvider;
		/// <summary>
		/// Serves the input and operation tables; every claim, count, list and input method creates
		/// its own connection from it.
		/// </summary>
		Torritix.QuickConnect.QcDbConnection.IQcDbConnectionProvider executionConnectionProvider;

		/// <summary>
		/// These table objects supply the names put into the $inputTable and $operationTable
		/// placeholders, and the column layout used by the converters.
		/// </summary>
		readonly Tables.InputTable inputTable = new Tables.InputTable();
		readonly Tables.PasswordOperationTable operationTable = new Tables.PasswordOperationTable();
		readonly Tables.ConfigurationTable configurationTable = new Tables.ConfigurationTable();

		public PasswordStorageManager(Torritix.QuickConnect.QcDbConnection.IQcDbConnectionProvider configurationConnectionProvider, Torritix.QuickConnect.QcDbConnection.IQcDbConnectionProvider executionConnectionProvider)
		{
			this.configurationConnectionProvider = configurationConnectionProvider;
			this.executionConnectionProvider = executionConnectionProvider;
		}

		public IInputRecordProcessor GetPendingInputRecordProcessor(Guid serviceId)
		{
			// A new guid per call ties together the lock, read and interlocking queries below,
			// which all receive it as $lockingGuid.
			var lockingGuid = Guid.NewGuid();

			IInputRecordProcessor inputRecordProcessor = null;

			// The wrapper disposes the connection when the block ends unless Commit was called, so
			// a handed-out processor keeps the connection while every other path closes it.
			using (DisposeIfNotCommited<Torritix.QuickConnect.QcDbConnection.IQcDbConnection> conn = Utils.CreateDisposeIfNotCommited(executionConnectionProvider.CreateDbConnection()))
			{
				// The transaction is begun before the exclusive "inputRecordLock" is taken, so the
				// lock and all claim queries run inside it; the lock is released when its using
				// block ends.
				conn.Item.BeginTransaction();
				using (conn.Item.SetLock("inputRecordLock", Torritix.QuickConnect.QcDbConnection.DbLockMode.Exclusive))
				{
					// lock input Records
					QueryBuilder bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.lockInputRecordsQuery);
					bulder.AddParameter("$inputTable", inputTable.TableName);
					// Guids are formatted with braces ("B") and single-quoted, then spliced into
					// the query text as literals rather than bound as parameters.
					bulder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
					bulder.AddParameter("$serviceId", Utils.SingleQuote(serviceId.ToString("B")));
					conn.Item.ExecuteNonQuery(bulder.GetParametrizedQuery());

					bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.getFirstLockedInputRecordQuery);
					bulder.AddParameter("$inputTable", inputTable.TableName);
					bulder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

					var converter = TableConverters.GetTableRecordToInputRecordConverter();
					// FirstOrDefault gives null when no row carries this call's guid, which skips
					// the interlocking check and returns null.
					var inputRecord = conn.Item.GetQueryResult(bulder.GetParametrizedQuery())
						.Select(record => converter(record))
						.FirstOrDefault();

					if (inputRecord != null)
					{

						// interlocking is found
						// another PS instance has processed the same input record
						// and created several operations for them

						bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.getInterlockingCountForInputRecordsQuery);
						bulder.AddParameter("$inputTable", inputTable.TableName);
						bulder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

						// These values are bound as real parameters and name the object whose
						// competing claims the interlocking query counts.
						var pars = new[] 
							{
								new KeyValuePair<string, Object>("@connectionId", inputRecord.ConnectionId),
								new KeyValuePair<string, Object>("@objectType", inputRecord.ObjectType),
								new KeyValuePair<string, Object>("@objectId", inputRecord.ObjectId),
							};

						var interlockingCount = conn.Item.GetScalarQueryResult<int>(bulder.GetParametrizedQuery(), pars);

						// Only a zero count hands out the record: the processor gets conn.Item and
						// the guid, and Commit stops the wrapper from disposing the connection.
						if (interlockingCount == 0)
						{
							inputRecordProcessor = new InputRecordProcessor(inputRecord, conn.Item, lockingGuid);
							conn.Commit();
						}
						else
						{
							// On interlock no Commit is made, so leaving the using block disposes
							// the connection and its open transaction, and null is returned.
							log.Warn("interlocking detected for serviceId={0}, connectionId={1}, objectId={2}", serviceId, inputRecord.ConnectionId, inputRecord.ObjectId);
						}
					}
				}
			};

			// Null means either nothing was pending for this service or the first claimed record
			// was interlocked.
			return inputRecordProcessor;
		}

		public IOperationProcessor GetPendingNewOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId)
		{
			// New means isFailed is NULL or 0 (includeNew only).
			return GetPendingOperationProcessor(targetConnectionId, serviceId, true, false);
		}

		public IOperationProcessor GetPendingFailedOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId)
		{
			// Failed means isFailed = 1 (includeFailed only).
			return GetPendingOperationProcessor(targetConnectionId, serviceId, false, true);
		}

		public void SaveInputRecord(InputRecord inputRecord)
		{
			using (Torritix.QuickConnect.QcDbConnection.IQcDbConnection conn = executionConnectionProvider.CreateDbConnection())
			{
				// The converter built from inputTable maps InputRecord properties to that table's
				// columns for a single insert on a short-lived connection.
				var converter = TableConverters.GetInputRecordToTableRecordConverter(inputTable);
				conn.InsertTableRecord(inputTable.TableName, converter(inputRecord));
			}
			// no need to raise event, hasInputRecords will be cleared when need and version will be changed
		}

		public IEnumerable<InputRecord> GetInputRecords()
		{
			// Only the factory and a query delegate are passed on; Utils.YieldFromConnection
			// decides when a connection is created and disposed, and this method opens none
			// itself.
			return Utils.YieldFromConnection<InputRecord>(
				executionConnectionProvider.CreateDbConnection,
				conn =>
				{
					var qb = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.getInputRecordsQuery);
					qb.AddParameter("$inputTable", inputTable.TableName);
					var converter = TableConverters.GetTableRecordToInputRecordConverter();
					return conn.GetQueryResult(qb.GetParametrizedQuery())
						.Select(record => converter(record));
				});
		}

		public Int64 GetOperationsForTargetConnectionCount(Guid targetConnectionId)
		{
			// Both flags set select the "1 = 1" predicate, so new and failed operations are
			// counted together.
			return GetOperationsForTargetConnectionCount(targetConnectionId, true, true);
		}

		public Int64 GetNewOperationsForTargetConnectionCount(Guid targetConnectionId)
		{
			return GetOperationsForTargetConnectionCount(targetConnectionId, true, false);
		}

		public Int64 GetFailedOperationsForTargetConnectionCount(Guid targetConnectionId)
		{
			return GetOperationsForTargetConnectionCount(targetConnectionId, false, true);
		}

		public IList<Guid> GetConnectionsRequiresNewOperation()
		{
			return GetConnectionsRequiresOperation(true, false);
		}

		public IList<Guid> GetConnectionsRequiresFailedOperation()
		{
			return GetConnectionsRequiresOperation(false, true);
		}

		/// <summary>
		/// Raised after a rule is saved or deleted, through RaiseVersionChanged.
		/// </summary>
		public event Action VersionChanged;

		#region Configuration

		public void SaveConfigurationEntry(PasswordSynchronizationRule rule)
		{
			using (Torritix.QuickConnect.QcDbConnection.IQcDbConnection conn = configurationConnectionProvider.CreateDbConnection())
			{
				var converter = TableConverters.GetPasswordSyncRuleToTableRecordConverter(configurationTable);
				// The upsert is keyed on RuleIdColumn, so saving a rule whose id already exists
				// replaces that row instead of adding a second one.
				conn.UpdateOrInsertTableRecord(configurationTable.TableName, converter(rule), Tables.ConfigurationTable.RuleIdColumn);
			}

			RaiseVersionChanged();
		}

		public IEnumerable<PasswordSynchronizationRule> GetConfigurationEntries()
		{
			return Utils.YieldFromConnection<PasswordSynchronizationRule>(
				configurationConnectionProvider.CreateDbConnection,
				conn =>
				{
					// The table name is wrapped in brackets; all columns are read and each row is
					// converted to a rule.
					string query = String.Format("select * from [{0}]", configurationTable.TableName);
					var converter = TableConverters.GetTableRecordToPasswordSyncRuleConverter();
					return conn.GetQueryResult(query)
						.Select(record => converter(record));
				});
		}

		public void DeleteConfigurationEntry(Guid ruleId)
		{
			using (Torritix.QuickConnect.QcDbConnection.IQcDbConnection conn = configurationConnectionProvider.CreateDbConnection())
			{
				// ruleId uses the default hyphenated format here, not the braced "B" format used
				// by the claim queries; when no row matches, nothing is deleted but VersionChanged
				// is still raised.
				string query = String.Format("delete from [{0}] where ruleId = '{1}'", configurationTable.TableName, ruleId.ToString());
				conn.ExecuteNonQuery(query);
			}
			RaiseVersionChanged();
		}		

		#endregion Configuration

		/// <summary>
		/// Shared by the new and failed claim paths; the flags only choose the isFailed predicate,
		/// and the claim steps match the input-record path under a separate "operationLock".
		/// </summary>
		IOperationProcessor GetPendingOperationProcessor(Guid targetConnectionId, Guid serviceId, bool includeNew, bool includeFailed)
		{
			var lockingGuid = Guid.NewGuid();

			IOperationProcessor operationProcessor = null;

			using (DisposeIfNotCommited<Torritix.QuickConnect.QcDbConnection.IQcDbConnection> conn = Utils.CreateDisposeIfNotCommited(executionConnectionProvider.CreateDbConnection()))
			{
				conn.Item.BeginTransaction();
				using (conn.Item.SetLock("operationLock", Torritix.QuickConnect.QcDbConnection.DbLockMode.Exclusive))
				{											
					QueryBuilder bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.lockOperationsQuery);
					bulder.AddParameter("$operationTable", operationTable.TableName);
					bulder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
					bulder.AddParameter("$serviceId",Utils.SingleQuote(serviceId.ToString("B")));
					// Example: new-only claims insert "(isFailed is NULL or isFailed = 0)", so a
					// row with isFailed = 1 is left to the failed path.
					if (includeNew && includeFailed)
						bulder.AddParameter("$isFailedPredicate", "1 = 1");
					else if (includeNew)
						bulder.AddParameter("$isFailedPredicate", "(isFailed is NULL or isFailed = 0)");
					else if (includeFailed)
						bulder.AddParameter("$isFailedPredicate", "(isFailed = 1)");
						
					// The target connection is bound as a parameter, while the guids above are
					// spliced into the text.
					var pars = new[] 
					{
						new KeyValuePair<string, Object>("@targetConnectionId", targetConnectionId)
					};
					
					conn.Item.ExecuteNonQuery(bulder.GetParametrizedQuery(), pars);

					bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.getFirstLockedOperationQuery);
					bulder.AddParameter("$operationTable", operationTable.TableName);
					bulder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

					var converter = TableConverters.GetTableRecordToPasswordOperationConverter();
					var passwordOperation = conn.Item.GetQueryResult(bulder.GetParametrizedQuery())
						.Select(record => converter(record))
						.FirstOrDefault();

					if (passwordOperation != null)
					{						
						// Interlocking is checked on the operation's target connection, target
						// object type (from TargetObject) and target object id.
						bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.getInterlockingCountForOperationsQuery);
						bulder.AddParameter("$operationTable", operationTable.TableName);
						bulder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

						var pars2 = new[] 
						{
							new KeyValuePair<string, Object>("@targetConnectionId", passwordOperation.TargetConnectionId),
							new KeyValuePair<string, Object>("@targetObjectType", passwordOperation.TargetObject.ObjectType),
							new KeyValuePair<string, Object>("@targetObjectId", passwordOperation.TargetObjectId),
						};
						var interlockingCount = conn.Item.GetScalarQueryResult<int>(bulder.GetParametrizedQuery(), pars2);
						if (interlockingCount == 0)
						{
							// As with input records, the processor takes over the open connection
							// and Commit keeps the wrapper from disposing it.
							operationProcessor = new OperationProcessor(passwordOperation, conn.Item, lockingGuid);
							conn.Commit();
						}
						else
						{
							// No Commit here, so the connection and transaction are disposed when
							// the using block ends, and null is returned.
							log.Warn("interlocking detected for serviceId={0}, connectionId={1}, objectId={2}", serviceId, passwordOperation.TargetConnectionId, passwordOperation.TargetObjectId);
						}

					}

				}
			}

			return operationProcessor;
		}

		long GetOperationsForTargetConnectionCount(Guid targetConnectionId, bool includeNew, bool includeFailed)
		{			
			long operationsForTargetConnectionCount;
			using (Torritix.QuickConnect.QcDbConnection.IQcDbConnection conn = executionConnectionProvider.CreateDbConnection())
			{
				// Unlike the claim path, this runs with no transaction or lock, so the count may
				// already be stale when it is used.
				QueryBuilder bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.getOperationsCountQuery);
				bulder.AddParameter("$operationTable", operationTable.TableName);
				// $top is replaced by a single space, so that placeholder adds nothing to the
				// count query.
				bulder.AddParameter("$top", " ");

				if (includeNew && includeFailed)
					bulder.AddParameter("$isFailedPredicate", "1 = 1");
				else if (includeNew)
					bulder.AddParameter("$isFailedPredicate", "(isFailed is NULL or isFailed = 0)");
				else if (includeFailed)
					bulder.AddParameter("$isFailedPredicate", "(isFailed = 1)");

				var pars = new[] 
				{
					new KeyValuePair<string, Object>("@targetConnectionId", targetConnectionId)
				};
				
				// The scalar is read as int and widened to long for the return value.
				operationsForTargetConnectionCount = conn.GetScalarQueryResult<int>(bulder.GetParametrizedQuery(), pars);
			}
			return operationsForTargetConnectionCount;
		}

		IList<Guid> GetConnectionsRequiresOperation(bool includeNew, bool includeFailed)
		{			
			using (Torritix.QuickConnect.QcDbConnection.IQcDbConnection conn = executionConnectionProvider.CreateDbConnection())
			{
				QueryBuilder bulder = new QueryBuilder(Torritix.QuickConnect.QcProjects.Properties.PasswordServiceDbResources.getConnectionsQuery);
				bulder.AddParameter("$operationTable", operationTable.TableName);

				if (includeNew && includeFailed)
					bulder.AddParameter("$isFailedPredicate", "1 = 1");
				else if (includeNew)
					bulder.AddParameter("$isFailedPredicate", "(isFailed is NULL or isFailed = 0)");
				else if (includeFailed)
					bulder.AddParameter("$isFailedPredicate", "(isFailed = 1)");

				// ToArray runs the query and reads the targetConnectionId column of every row
				// before the using block disposes the connection; a lazy sequence would be
				// enumerated after the connection was gone.
				return conn.GetQueryResult(bulder.GetParametrizedQuery())
					.Select(record => ((Guid)record["targetConnectionId"])).ToArray();
			}
		}

		void RaiseVersionChanged()
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			var h = VersionChanged;
			if (h != null) h();
		}
	}
}
