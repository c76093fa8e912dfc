/*
 * Handles one password-service input record on a connection that this object owns, working on rows
 * marked with lockingGuid. SavePasswordOperation inserts an operation row built by the table
 * converter, and DeleteInputRecord deletes the input rows locked with the guid. Commit runs the
 * old-locked-record deletion with the current record's id, removes the guid's locks and then
 * commits the connection's current transaction, so a transaction must already be open on that
 * connection. Dispose disposes the connection whether or not Commit ran.
 */
using System;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Properties;
using Torritix.QuickConnect.QcProjects.QcPasswordService.Tables;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
  internal class InputRecordProcessor : IInputRecordProcessor
  {
    private readonly InputTable inputTable = new InputTable();
    private readonly PasswordOperationTable operationTable = new PasswordOperationTable();
    private readonly IQcDbConnection dbConnection;
    private readonly InputRecord inputRecord;

    private readonly Guid lockingGuid;

    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    internal InputRecordProcessor(InputRecord inputRecord, IQcDbConnection dbConnection, Guid lockingGuid)
    {
      this.dbConnection = dbConnection;
      this.inputRecord = inputRecord;
      this.lockingGuid = lockingGuid;
    }

    public InputRecord InputRecord
    {
      get
      {
        return inputRecord;
      }
    }

    public void SavePasswordOperation(PasswordOperationEntry passwordOperation)
    {
      var converter = TableConverters.GetPasswordOperationToTableRecordConverter(operationTable);
      dbConnection.InsertTableRecord(operationTable.TableName, converter(passwordOperation));
    }

    public void DeleteInputRecord()
    {
      QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteLockedInputRecordsQuery);
      queryBuilder.AddParameter("$inputTable", inputTable.TableName);
      // The guid is written in "B" format, with braces, and wrapped in single quotes so the query
      // receives it as a string literal.
      queryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

      dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
    }

    public void Commit()
    {
      DeleteOldOperations(inputRecord);

      QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.removeLocksForInputRecordsQuery);
      queryBuilder.AddParameter("$inputTable", inputTable.TableName);
      queryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

      dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());

      // Commit comes last, so if either statement above throws, this method does not commit the
      // transaction.
      dbConnection.CurrentTransaction.Commit();
    }

    public void Dispose()
    {
      // The connection is disposed here even when Commit was never called, so this object must not
      // outlive the work on it.
      ExceptionUtils.TryDispose(dbConnection);
    }

    /// <exception cref="DbConnectionException">Operation on database failed.</exception>
    private void DeleteOldOperations(InputRecord currentInputRecord)
    {
      QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteOldLockedInputRecordsQuery);
      queryBuilder.AddParameter("$inputTable", inputTable.TableName);
      queryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
      queryBuilder.AddParameter("$id", currentInputRecord.Id.ToString());

      dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
    }

  }
}
