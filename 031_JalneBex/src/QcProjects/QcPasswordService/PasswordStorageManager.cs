/*
 * Stores password synchronization work in a database and hands it out one item at a time: input
 * records and password operations are claimed by a service, sync rules are kept as configuration,
 * and applied operations are kept as history. Rule reads and writes use the configuration
 * connection provider, and every other call uses the execution provider.
 * GetPendingInputRecordProcessor and GetPendingOperationProcessor claim work the same way. Inside
 * a transaction and an exclusive named lock, they stamp rows with a fresh GUID, read the first
 * stamped row, and return it wrapped in a processor only when an interlocking count is zero.
 * Saving or deleting a rule raises VersionChanged so listeners can reload configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using JalneBex.Common.Operations;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;
using JalneBex.PasswordService.Entries;
using JalneBex.ServiceModel;
using JalneBex.QcProjects.QcPasswordService.Tables;
using JalneBex.QcProjects.Tables;
using JalneBex.QcProjects.ConfigurationVersioning;
using JalneBex.QcProjects.TableManagers;
using JalneBex.QcProjects.Properties;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace JalneBex.QcProjects.QcPasswordService
{
   /// <summary>
   /// VersionChanged, the IVersioningItem member, is raised only by the two rule writers,
   /// SaveConfigurationEntry and DeleteConfigurationEntry.
   /// </summary>
   public class PasswordStorageManager : IPasswordStorageManager, IVersioningItem
   {
      static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
      /// <summary>
      /// Set on the connection in both ClearHistory overloads before their delete statement runs.
      /// </summary>
      const int clearHistoryCommandTimeoutSec = 0; // Meaning infinite timeout
      /// <summary>
      /// Used only by the rule methods SaveConfigurationEntry, GetConfigurationEntries and
      /// DeleteConfigurationEntry.
      /// </summary>
      IQcDbConnectionProvider configurationConnectionProvider;
      /// <summary>
      /// Used for input records, operation claims and counts, connection lists and all history
      /// calls.
      /// </summary>
      IQcDbConnectionProvider executionConnectionProvider;
      /// <summary>
      /// Each manager creates these table objects once and never reassigns them; the methods use
      /// them mainly for the table names they put into query text.
      /// </summary>
      private readonly InputTable inputTable = new InputTable();
      private readonly PasswordOperationTable operationTable = new PasswordOperationTable();
      private readonly PasswordOperationHistoryTable operationHistoryTable;
      private readonly ConfigurationTable configurationTable;

      /// <summary>
      /// Neither provider is checked here, so a null provider only fails when a method that uses it
      /// opens a connection.
      /// </summary>
      public PasswordStorageManager(IQcDbConnectionProvider configurationConnectionProvider, IQcDbConnectionProvider executionConnectionProvider)
      {
         this.configurationConnectionProvider = configurationConnectionProvider;
         this.executionConnectionProvider = executionConnectionProvider;
         operationHistoryTable = new PasswordOperationHistoryTable();
         configurationTable = new ConfigurationTable();
      }

      #region IVersioningItem Members

      /// <summary>
      /// Raised through RaiseVersionChanged after a rule is saved or deleted; handlers get no
      /// arguments and must re-read the rules themselves.
      /// </summary>
      public event Action VersionChanged;

      #endregion

      #region IPasswordStorageManager Members

      /// <summary>
      /// Returns null when no record gets stamped or when the stamped record interlocks with
      /// others; otherwise the processor owns the connection and its open transaction.
      /// </summary>
      public IInputRecordProcessor GetPendingInputRecordProcessor(Guid serviceId)
      {
         // Each call uses a fresh GUID to mark the rows it stamps, so the following select finds
         // only rows claimed by this call and not rows stamped by other callers.
         Guid lockingGuid = Guid.NewGuid();

         IInputRecordProcessor result = null;
         // Commit on the wrapper is reached only after a processor has been built around the same
         // connection; on both null paths the wrapper is still uncommitted when this using block
         // exits.
         using (DisposeIfNotCommited<IQcDbConnection> operationListConnection = Utils.CreateDisposeIfNotCommited(executionConnectionProvider.CreateDbConnection()))
         {
            operationListConnection.Item.BeginTransaction();
            // The exclusive lock "inputRecordLock" is held across the stamp, the read and the
            // interlock check. It is released when this inner using block ends, before the
            // connection wrapper is disposed.
            using (operationListConnection.Item.SetLock("inputRecordLock", DbLockMode.Exclusive))
            {
               QueryBuilder lockRecordQueryBuilder = new QueryBuilder(PasswordServiceDbResources.lockInputRecordsQuery);
               lockRecordQueryBuilder.AddParameter("$inputTable", inputTable.TableName);
               // Table name and GUIDs are put into the resource query as text; GUIDs use the
               // braced "B" format and are wrapped by Utils.SingleQuote.
               lockRecordQueryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
               lockRecordQueryBuilder.AddParameter("$serviceId", Utils.SingleQuote(serviceId.ToString("B")));
               operationListConnection.Item.ExecuteNonQuery(lockRecordQueryBuilder.GetParametrizedQuery());

               QueryBuilder getRecordQueryBuilder = new QueryBuilder(PasswordServiceDbResources.getFirstLockedInputRecordQuery);
               getRecordQueryBuilder.AddParameter("$inputTable", inputTable.TableName);
               getRecordQueryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
               var converter = TableConverters.GetTableRecordToInputRecordConverter();

               // Only the first stamped row is converted; FirstOrDefault yields null when the
               // stamp matched no rows, and the method then returns null.
               InputRecord inputRecord = operationListConnection.Item.
                  GetQueryResult(getRecordQueryBuilder.GetParametrizedQuery()).
                  Select(record => converter(record)).
                  FirstOrDefault();
               if(inputRecord != null)
               {
                  // interlocking determined
                  getRecordQueryBuilder = new QueryBuilder(PasswordServiceDbResources.getInterlockingCountForInputRecordsQuery);
                  getRecordQueryBuilder.AddParameter("$inputTable", inputTable.TableName);
                  getRecordQueryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
                  // The interlocking query gets the record's connection, object type and object ID
                  // as named parameters, plus this call's locking GUID as text.
                  var args = new KeyValuePair<string, object>[]
                  {
                     new KeyValuePair<string, object>("@connectionId", inputRecord.ConnectionId),
                     new KeyValuePair<string, object>("@objectType", inputRecord.ObjectType),
                     new KeyValuePair<string, object>("@objectId", inputRecord.ObjectId),
                  };
                  int interlockingCount = operationListConnection.Item.GetScalarQueryResult<int>(getRecordQueryBuilder.GetParametrizedQuery(), args);
                  // Only a count of zero produces a processor; any other count logs a warning,
                  // leaves result null and skips Commit.
                  if (interlockingCount == 0)
                  {
                     // The processor keeps the connection and the locking GUID, so it can still
                     // reach the rows stamped above; Commit is called only once it exists.
                     result = new InputRecordProcessor(inputRecord, operationListConnection.Item, lockingGuid);
                     operationListConnection.Commit();
                  }
                  else
                  {
                     log.Warn("interlocking detected for serviceId={0}, connectionId={1}, objectId={2}", serviceId, inputRecord.ConnectionId, inputRecord.ObjectId);
                  }
               }
            }
         }
         return result;
      }

      public IOperationProcessor GetPendingNewOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId)
      {
         // With includeNew alone, the stamp predicate becomes "(isFailed is NULL or isFailed =
         // 0)", so rows with no isFailed value count as new.
         return GetPendingOperationProcessor(targetConnectionId, serviceId, includeNew: true, includeFailed: false);
      }

      public IOperationProcessor GetPendingFailedOperationForTargetConnectionProcessor(Guid targetConnectionId, Guid serviceId)
      {
         // With includeFailed alone, the stamp predicate becomes "(isFailed = 1)".
         return GetPendingOperationProcessor(targetConnectionId, serviceId, includeNew: false, includeFailed: true);
      }

      /// <summary>
      /// Each call opens a short-lived execution connection and inserts one converted row, with no
      /// transaction and nothing returned.
      /// </summary>
      public void SaveInputRecord(InputRecord inputRecord)
      {
         using (IQcDbConnection connection = executionConnectionProvider.CreateDbConnection())
         {
            Converter<InputRecord, TableRecord> converter = TableConverters.GetInputRecordToTableRecordConverter(inputTable);
            connection.InsertTableRecord(inputTable.TableName, converter(inputRecord));
         }
      }

      public IEnumerable<InputRecord> GetInputRecords()
      {
         // Utils.YieldFromConnection gets the connection factory rather than an open connection,
         // so opening and closing the connection is left to that helper.
         return Utils.YieldFromConnection(
            executionConnectionProvider.CreateDbConnection,
            conn =>
            {
               QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.getInputRecordsQuery);
               queryBuilder.AddParameter("$inputTable", inputTable.TableName);
               var converter = TableConverters.GetTableRecordToInputRecordConverter();
               return conn.GetQueryResult(queryBuilder.GetParametrizedQuery()).Select(record => converter(record));
            });
      }

      public long GetOperationsForTargetConnectionCount(Guid targetConnectionId)
      {
         // Both flags set selects the "TRUE" predicate, so new and failed operations for the
         // target are counted together.
         return GetOperationsForTargetConnectionCount(targetConnectionId, includeNew: true, includeFailed: true);
      }

      public long GetNewOperationsForTargetConnectionCount(Guid targetConnectionId)
      {
         return GetOperationsForTargetConnectionCount(targetConnectionId, includeNew: true, includeFailed: false);
      }

      public long GetFailedOperationsForTargetConnectionCount(Guid targetConnectionId)
      {
         return GetOperationsForTargetConnectionCount(targetConnectionId, includeNew: false, includeFailed: true);
      }

      /// <summary>
      /// Returns list of connections, that have at least one NEW operation to process.
      /// </summary>
      public IList<Guid> GetConnectionsRequiresNewOperation()
      {
         // Flags (true, false) select the predicate for rows whose isFailed is NULL or 0.
         return GetConnectionsRequiresOperation(true, false);
      }

      /// <summary>
      /// Return list of connections, that have at least one FAILED operation to process.
      /// </summary>
      public IList<Guid> GetConnectionsRequiresFailedOperation()
      {
         // Flags (false, true) select the predicate for rows with isFailed = 1.
         return GetConnectionsRequiresOperation(false, true);
      }
      #endregion

      #region IConfigurationStorage Members

      /// <summary>
      /// Upserts the rule, matching it on the RuleId column, then raises VersionChanged after the
      /// connection is disposed; if the write throws, no event is raised.
      /// </summary>
      public void SaveConfigurationEntry(PasswordSynchronizationRule rule)
      {
         using (IQcDbConnection connection = configurationConnectionProvider.CreateDbConnection())
         {
            Converter<PasswordSynchronizationRule, TableRecord> converter = TableConverters.GetPasswordSyncRuleToTableRecordConverter(configurationTable);
            connection.UpdateOrInsertTableRecord(configurationTable.TableName, converter(rule), new[] { ConfigurationTable.RuleIdColumn });
         }
         RaiseVersionChanged();
      }

      /// <summary>
      /// Returns every column of every row in the configuration table, with no filtering or
      /// ordering here.
      /// </summary>
      public IEnumerable<PasswordSynchronizationRule> GetConfigurationEntries()
      {
         return Utils.YieldFromConnection(
            configurationConnectionProvider.CreateDbConnection,
            conn =>
            {
               string query = String.Format("select * from [{0}]", configurationTable.TableName);
               var converter = TableConverters.GetTableRecordToPasswordSyncRuleConverter();
               return conn.GetQueryResult(query).Select(record => converter(record));
            });
      }

      /// <summary>
      /// VersionChanged is raised even when no row had this ruleId, because the affected row count
      /// is not checked.
      /// </summary>
      public void DeleteConfigurationEntry(Guid ruleId)
      {
         using (IQcDbConnection connection = configurationConnectionProvider.CreateDbConnection())
         {
            string query = String.Format("delete from [{0}] where ruleId = '{1}'", configurationTable.TableName, ruleId.ToString());
            connection.ExecuteNonQuery(query);
         }
         RaiseVersionChanged();
      }

      #endregion

      #region IHistoryStorage Members

      /// <summary>
      /// Builds four column filters (source connection, source object type and an inclusive
      /// ApplyTime range) and hands them to FindHistoryEntries. For example, fromDate equal to
      /// toDate matches only rows whose ApplyTime is exactly that value.
      /// </summary>
      public IEnumerable<IOperationResult<IOperation>> FindHistoryEntriesForSourceConnection(
            Guid connectionId,
            string objectType,
            DateTime fromDate,
            DateTime toDate,
            OperationPropertyFilter[] filters,
            int topNumber)
      {
         var connectionIdColumnFilter = new EqualColumnFilter(PasswordOperationHistoryTable.SourceConnectionIdColumn, connectionId);
         var objectTypeColumnFilter = new EqualColumnFilter(PasswordOperationHistoryTable.SourceObjectTypeColumn, objectType);
         var timeRangeFilterMin = new GreaterOrEqualColumnFilter(PasswordOperationHistoryTable.ApplyTimeColumn, fromDate);
         var timeRangeFilterMax = new LessOrEqualColumnFilter(PasswordOperationHistoryTable.ApplyTimeColumn, toDate);
         ColumnFilter[] operationsFilter = new ColumnFilter[]
            {
                 connectionIdColumnFilter,
                 objectTypeColumnFilter,
                 timeRangeFilterMin,
                 timeRangeFilterMax
            };

         return FindHistoryEntries(operationsFilter, filters, topNumber);
      }

      /// <summary>
      /// Works like the source variant but matches on the target connection and target object type
      /// columns.
      /// </summary>
      public IEnumerable<IOperationResult<IOperation>> FindHistoryEntriesForTargetConnection(
            Guid connectionId,
            string objectType,
            DateTime fromDate,
            DateTime toDate,
            OperationPropertyFilter[] filters,
            int topNumber)
      {
         var connectionIdColumnFilter = new EqualColumnFilter(PasswordOperationHistoryTable.TargetConnectionIdColumn, connectionId);
         var objectTypeColumnFilter = new EqualColumnFilter(PasswordOperationHistoryTable.TargetObjectTypeColumn, objectType);
         var timeRangeFilterMin = new GreaterOrEqualColumnFilter(PasswordOperationHistoryTable.ApplyTimeColumn, fromDate);
         var timeRangeFilterMax = new LessOrEqualColumnFilter(PasswordOperationHistoryTable.ApplyTimeColumn, toDate);
         ColumnFilter[] operationsFilter = new ColumnFilter[]
            {
                 connectionIdColumnFilter,
                 objectTypeColumnFilter,
                 timeRangeFilterMin,
                 timeRangeFilterMax
            };
         return FindHistoryEntries(operationsFilter, filters, topNumber);
      }

      /// <summary>
      /// Each of the five columns must match exactly, including the apply time, and the result is
      /// true when one or more rows match.
      /// </summary>
      public bool IsHistoryEntryExists(DateTime operationTime, Guid sourceConnectionId, Guid targetConnectionId, Guid sourceObjectAnchor, Guid targetObjectAnchor)
      {
         var historyEntryFilter = new EqualColumnFilter[]
            {
               new EqualColumnFilter(PasswordOperationHistoryTable.ApplyTimeColumn, operationTime),
               new EqualColumnFilter(PasswordOperationHistoryTable.SourceConnectionIdColumn, sourceConnectionId),
               new EqualColumnFilter(PasswordOperationHistoryTable.TargetConnectionIdColumn, targetConnectionId),
               new EqualColumnFilter(PasswordOperationHistoryTable.SourceObjectIdColumn, sourceObjectAnchor),
               new EqualColumnFilter(PasswordOperationHistoryTable.TargetObjectIdColumn, targetObjectAnchor)
            };

         using (IQcDbConnection connection = executionConnectionProvider.CreateDbConnection())
         {
            return connection.SelectCount(operationHistoryTable.TableName, historyEntryFilter) > 0;
         }
      }

      /// <summary>
      /// Deletes every history row with no filter, and only logs the affected row count.
      /// </summary>
      public void ClearHistory()
      {
         try
         {
            string deleteQuery = String.Format("delete from [{0}]", operationHistoryTable.TableName);

            using (IQcDbConnection connection = executionConnectionProvider.CreateDbConnection())
            {
               connection.CommandsTimeout = clearHistoryCommandTimeoutSec;
               int rows = connection.ExecuteNonQuery(deleteQuery);
               log.Debug("rowsAffected: {0}", rows);
            }
         }
         finally
         {
            log.Debug("}");
         }
      }
      public void ClearHistory(DateTime clearStartDate)
      {
         log.Debug("{");
         log.Debug("ClearStartDate: {0}", clearStartDate);
         // Dates SqlDateTime cannot hold are rejected before any connection opens. For example,
         // default(DateTime) lies below SqlDateTime.MinValue and throws
         // ArgumentOutOfRangeException.
         if (!(clearStartDate >= SqlDateTime.MinValue.Value && clearStartDate <= SqlDateTime.MaxValue.Value))
         {
            throw new ArgumentOutOfRangeException("clearStartDate", clearStartDate, "Date is out of range!");
         }

         try
         {
            using (IQcDbConnection connection = executionConnectionProvider.CreateDbConnection())
            {
               // Removes rows whose ApplyTime is on or before clearStartDate; the date goes in
               // through a SqlParameter rather than being formatted into the text.
               string deleteQuery = 
                     String.Format("delete from [{0}] where [{1}] <= @ClearStartDate", 
                        operationHistoryTable.TableName,
                        PasswordOperationHistoryTable.ApplyTimeColumn.Name);
               SqlParameter[] parameters = new SqlParameter[]
                  {
                     new SqlParameter("@ClearStartDate", clearStartDate)
                  };

               connection.CommandsTimeout = clearHistoryCommandTimeoutSec;
               connection.ExecuteNonQuery(deleteQuery, parameters);
            }
         }
         finally
         {
            log.Debug("}");
         }
      }

      /// <summary>
      /// The entry is converted before the connection opens, so a failing conversion never opens a
      /// connection.
      /// </summary>
      public void SaveOperationHistory(PasswordOperationHistoryEntry operation)
      {
         TableRecord tableRecord = TableConverters.GetPasswordOperationHistoryToTableRecordConverter(operationHistoryTable)(operation);
         using (IQcDbConnection connection = executionConnectionProvider.CreateDbConnection())
         {
            connection.InsertTableRecord(operationHistoryTable.TableName, tableRecord);
         }
      }

      /// <summary>
      /// Serves both history searches. It selects eleven fixed columns, applies the caller's column
      /// filters plus any derived from property filters, and orders by ApplyTime with the newest
      /// first.
      /// </summary>
      private IEnumerable<IOperationResult<IOperation>> FindHistoryEntries(ColumnFilter[] operationsFilter, OperationPropertyFilter[] propertyFilters, int topNumber)
      {
         return Utils.YieldFromConnection(
                  executionConnectionProvider.CreateDbConnection,
                  conn =>
                  {
                     TableColumn[] selectColumnList = 
                     {
                        PasswordOperationHistoryTable.InputIdColumn,
                        PasswordOperationHistoryTable.OriginalUtcTimeColumn,
                        PasswordOperationHistoryTable.ApplyTimeColumn,
                        PasswordOperationHistoryTable.SourceConnectionIdColumn,
                        PasswordOperationHistoryTable.TargetConnectionIdColumn,
                        PasswordOperationHistoryTable.SourceObjectColumn,
                        PasswordOperationHistoryTable.TargetObjectColumn,
                        PasswordOperationHistoryTable.IsFailedColumn,
                        PasswordOperationHistoryTable.RunResultsColumn,
                        PasswordOperationHistoryTable.ServiceIdColumn,
                        PasswordOperationHistoryTable.ServiceNameColumn, 
                     };
                     // This is only an initial capacity: four range filters plus two property
                     // filters give 6, but the property filters may expand into a different number
                     // of column filters.
                     var filterList = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
                     filterList.AddRange(operationsFilter);
                     // An empty propertyFilters array skips the conversion, and a null one throws
                     // at .Length on the line above.
                     if (propertyFilters.Length > 0)
                     {
                        filterList.AddRange(ColumnFilterUtils.CreateOperationColumnFilters(
                           propertyFilters,
                           PasswordOperationHistoryTable.SourceObjectColumn,
                           PasswordOperationHistoryTable.TargetObjectColumn,
                           null));
                     }
                     var converter = TableConverters.GetTableRecordToPasswordOperationHistoryConverter();
                     // The row limit is set on the connection used for this one select, so
                     // topNumber bounds how many history entries come back.
                     conn.SelectResultsLimit = topNumber;
                     return conn.Select(operationHistoryTable.TableName, selectColumnList, filterList.ToArray(), PasswordOperationHistoryTable.ApplyTimeColumn, OrderBy.Desc)
                        .Select(record => converter(record));
                  });
      }

      #endregion

      /// <summary>
      /// Follows the same claim pattern as GetPendingInputRecordProcessor, but on the operation
      /// table under the lock name "operationLock", with the isFailed flags deciding which
      /// operations may be stamped.
      /// </summary>
      private IOperationProcessor GetPendingOperationProcessor(Guid targetConnectionId, Guid serviceId, bool includeNew, bool includeFailed)
      {
         Guid lockingGuid = Guid.NewGuid();
         IOperationProcessor result = null;
         using (DisposeIfNotCommited<IQcDbConnection> operationListConnection = Utils.CreateDisposeIfNotCommited(executionConnectionProvider.CreateDbConnection()))
         {
            operationListConnection.Item.BeginTransaction();
            using (operationListConnection.Item.SetLock("operationLock", DbLockMode.Exclusive))
            {
               QueryBuilder lockRecordQueryBuilder = new QueryBuilder(PasswordServiceDbResources.lockOperationsQuery);
               lockRecordQueryBuilder.AddParameter("$operationTable", operationTable.TableName);
               lockRecordQueryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
               lockRecordQueryBuilder.AddParameter("$serviceId", Utils.SingleQuote(serviceId.ToString("B")));
               // For example, includeNew true with includeFailed false substitutes "(isFailed is
               // NULL or isFailed = 0)". If both flags are false, no value is added for
               // $isFailedPredicate, though every caller in this class passes at least one true
               // flag.
               if (includeNew && includeFailed)
                  lockRecordQueryBuilder.AddParameter("$isFailedPredicate", "TRUE"); // Use any fake predicate
               else if(includeNew)
                  lockRecordQueryBuilder.AddParameter("$isFailedPredicate", "(isFailed is NULL or isFailed = 0)");
               else if (includeFailed)
                  lockRecordQueryBuilder.AddParameter("$isFailedPredicate", "(isFailed = 1)");

               // The target connection ID is passed as a named parameter rather than put into the
               // query text.
               operationListConnection.Item.ExecuteNonQuery(lockRecordQueryBuilder.GetParametrizedQuery(),
                  new KeyValuePair<string, object>("@targetConnectionId", targetConnectionId));


               QueryBuilder getRecordQueryBuilder = new QueryBuilder(PasswordServiceDbResources.getFirstLockedOperationQuery);
               getRecordQueryBuilder.AddParameter("$operationTable", operationTable.TableName);
               getRecordQueryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

               var converter = TableConverters.GetTableRecordToPasswordOperationConverter();
               PasswordOperationEntry operation = operationListConnection.Item
                  .GetQueryResult(getRecordQueryBuilder.GetParametrizedQuery())
                  .Select(record => converter(record))
                  .FirstOrDefault();
               if (operation != null)
               {
                  getRecordQueryBuilder = new QueryBuilder(PasswordServiceDbResources.getInterlockingCountForOperationsQuery);
                  getRecordQueryBuilder.AddParameter("$operationTable", operationTable.TableName);
                  getRecordQueryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
                  var args = new KeyValuePair<string, object>[]
                  {
                     new KeyValuePair<string, object>("@targetConnectionId", operation.TargetConnectionId),
                     new KeyValuePair<string, object>("@targetObjectType", operation.TargetObject.ObjectType),
                     new KeyValuePair<string, object>("@targetObjectId", operation.TargetObject.ObjectId.AsAnchor()),
                  };
                  int interlockingCount = operationListConnection.Item.GetScalarQueryResult<int>(getRecordQueryBuilder.GetParametrizedQuery(), args);
                  if (interlockingCount == 0)
                  {
                     result = new OperationProcessor(operation, operationListConnection.Item, lockingGuid);
                     operationListConnection.Commit();
                  }
                  else
                  {
                     log.Warn("interlocking detected for serviceId={0}, connectionId={1}, objectId={2}", serviceId, operation.TargetConnectionId, operation.TargetObject.ObjectId.AsAnchor());
                  }
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Uses a plain connection with no transaction or lock, so the count is a snapshot. The
      /// scalar is read as int and widened to long on return.
      /// </summary>
      private long GetOperationsForTargetConnectionCount(Guid targetConnectionId, bool includeNew, bool includeFailed)
      {
         using (IQcDbConnection operationListConnection = executionConnectionProvider.CreateDbConnection())
         {
            QueryBuilder lockRecordQueryBuilder = new QueryBuilder(PasswordServiceDbResources.getOperationsCountQuery);
            lockRecordQueryBuilder.AddParameter("$operationTable", operationTable.TableName);
            lockRecordQueryBuilder.AddParameter("$top", " ");
            if (includeNew && includeFailed)
               lockRecordQueryBuilder.AddParameter("$isFailedPredicate", "TRUE"); // Use any fake predicate
            else if(includeNew)
               lockRecordQueryBuilder.AddParameter("$isFailedPredicate", "(isFailed is NULL or isFailed = 0)");
            else if (includeFailed)
               lockRecordQueryBuilder.AddParameter("$isFailedPredicate", "(isFailed = 1)");

            return operationListConnection.GetScalarQueryResult<int>(lockRecordQueryBuilder.GetParametrizedQuery(),
               new KeyValuePair<string, object>("@targetConnectionId", targetConnectionId));
         }

      }

      /// <summary>
      /// Returns one GUID per result row, read from the targetConnectionId column; ToArray
      /// materializes them before the connection is disposed at the end of the using block.
      /// </summary>
      private IList<Guid> GetConnectionsRequiresOperation(bool includeNew, bool includeFailed)
      {
         using (IQcDbConnection connection = executionConnectionProvider.CreateDbConnection())
         {
            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.getConnectionsQuery);
            queryBuilder.AddParameter("$operationTable", operationTable.TableName);
            if (includeNew && includeFailed)
               queryBuilder.AddParameter("$isFailedPredicate", "TRUE"); // Use any fake predicate
            else if(includeNew)
               queryBuilder.AddParameter("$isFailedPredicate", "(isFailed is NULL or isFailed = 0)");
            else if (includeFailed)
               queryBuilder.AddParameter("$isFailedPredicate", "(isFailed = 1)");
            return connection.GetQueryResult(queryBuilder.GetParametrizedQuery())
               .Select(record => (Guid)record["targetConnectionId"]).ToArray();
         }
      }

      /// <summary>
      /// The delegate is copied to a local first, so a handler removed between the null check and
      /// the call cannot leave a null invocation.
      /// </summary>
      private void RaiseVersionChanged()
      {
         var vc = VersionChanged;
         if(vc != null)
            vc();
      }
   }


}
