/*
 * Handles one password operation row on a connection that this object owns, working on rows marked
 * by lockingGuid. SaveOperationResult writes the operation's apply time, retry count and failed
 * flag back to the row with its id. DeleteOperation deletes the operation rows locked with the
 * guid. Commit deletes old locked operations using the current operation's id, clears the guid's
 * locks and commits the connection's current transaction, which must already exist. Dispose
 * disposes the connection, committed or not.
 */
using System;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Properties;
using Torritix.QuickConnect.QcProjects.QcPasswordService.Tables;
using Torritix.QuickConnect.QcProjects.TableManagers;
using System.Data.SqlClient;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
  internal class OperationProcessor : IOperationProcessor
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private readonly IQcDbConnection dbConnection;
    private readonly PasswordOperationEntry operation;

    private readonly Guid lockingGuid;

    private readonly PasswordOperationTable operationTable = new PasswordOperationTable();

    internal OperationProcessor(PasswordOperationEntry operation, IQcDbConnection dbConnection, Guid lockingGuid)
    {
      // Only the operation is checked for null. SaveOperationResult, Commit and the Operation
      // property all read it, while dbConnection is stored unchecked.
      if (operation == null)
      {
        throw new ArgumentNullException("operation");
      }

      this.dbConnection = dbConnection;
      this.operation = operation;
      this.lockingGuid = lockingGuid;
    }

    #region IOperationProcessor Members

    public PasswordOperationEntry Operation
    {
      get
      {
        return operation;
      }
    }

    /// <exception cref="DbConnectionException">Db operation failed.</exception>
    public void SaveOperationResult()
    {
      // The table name is substituted into the query text, while the row values are passed as
      // SqlParameters. The names @applyTime, @retryCount, @isFailed and @id must therefore match
      // those used in the resource query.
      QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.updateOperationResultQuery);
      queryBuilder.AddParameter("$operationTable", operationTable.TableName);
      SqlParameter[] parameters = new[] { new SqlParameter("@applyTime", operation.ApplyTime),
                                          new SqlParameter("@retryCount", operation.RetryCount),
                                          new SqlParameter("@isFailed", operation.IsFailed),
                                          new SqlParameter("@id", operation.Id) };

      dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery(), parameters);
    }

    public void DeleteOperation()
    {
      QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteLockedOperationsQuery);
      queryBuilder.AddParameter("$operationTable", operationTable.TableName);
      // The guid is formatted with braces ("B") and wrapped in single quotes so it reaches the
      // query as a string literal.
      queryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

      dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
    }

    public void Commit()
    {
      DeleteOldOperations(operation);

      QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.removeLocksForOperationsQuery);
      queryBuilder.AddParameter("$operationTable", operationTable.TableName);
      queryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));

      dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());

      // This runs only after both statements above succeed; an exception from either one leaves
      // the transaction uncommitted by this method.
      dbConnection.CurrentTransaction.Commit();
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      ExceptionUtils.TryDispose(dbConnection);
    }

    #endregion

    /// <exception cref="DbConnectionException">Operation on the database failed.</exception>
    private void DeleteOldOperations(PasswordOperationEntry currentOperation)
    {
      QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteOldLockedOperationsQuery);
      queryBuilder.AddParameter("$operationTable", operationTable.TableName);
      queryBuilder.AddParameter("$lockingGuid", Utils.SingleQuote(lockingGuid.ToString("B")));
      queryBuilder.AddParameter("$id", currentOperation.Id.ToString());

      dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
    }
  }
}
