/*
 * Processes one locked password operation on a connection that the processor owns. Callers can
 * write the operation's result fields back and delete the rows locked under this processor's GUID.
 * They then call Commit, which runs a cleanup query keyed by the operation's id, removes the locks
 * and commits the connection's current transaction. Query templates come from stored resource
 * strings, with table names and the GUID substituted as text.
 */
using System;
using JalneBex.QcProjects.QcPasswordService.Tables;
using JalneBex.QcProjects.TableManagers;
using JalneBex.PasswordService.Entries;
using JalneBex.QcProjects.Properties;
using JalneBex.Common;
using System.Data.SqlClient;
using JalneBex.QcDbConnection;

namespace JalneBex.QcProjects.QcPasswordService
{
    internal class OperationProcessor: IOperationProcessor
    {
        #region Class members 

        PasswordOperationTable operationTable = new PasswordOperationTable();
        PasswordOperationHistoryTable operationHistoryTable = new PasswordOperationHistoryTable();
        IQcDbConnection dbConnection;
        PasswordOperationEntry operation;
        Guid lockingGuid;
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion
        #region Contructores

        /// <summary>
        /// Only the operation is checked for null; the connection and the GUID are stored as given.
        /// </summary>
        internal OperationProcessor(PasswordOperationEntry operation, IQcDbConnection dbConnection, Guid lockingGuid)
        {
            if (operation == null)
                throw new ArgumentNullException("operation");

            this.dbConnection = dbConnection;
            this.operation = operation;
            this.lockingGuid = lockingGuid;
        }
        #endregion


        #region IOperationProcessor Members


        public PasswordOperationEntry Operation
        {
            get
            {
                return operation;
            }
        }

        public void SaveOperationResult()
        {
            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.updateOperationResultQuery);
            queryBuilder.AddParameter("$operationTable", operationTable.TableName);
            SqlParameter[] queryParams = new SqlParameter[]
            {
                new SqlParameter("@applyTime", operation.ApplyTime),
                new SqlParameter("@retryCount", operation.RetryCount),
                new SqlParameter("@isFailed", operation.IsFailed),
                new SqlParameter("@id", operation.Id)
            };

            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery(), queryParams);
        }

        public void DeleteOperation()
        {
            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteLockedOperationsQuery);
            queryBuilder.AddParameter("$operationTable", operationTable.TableName);
            // The GUID goes in braced "B" form wrapped in single quotes, the same literal used by
            // Commit and by the cleanup query, so all three queries receive identical text.
            queryBuilder.AddParameter("$lockingGuid", lockingGuid.ToString("B").SingleQuote());

            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
        }

        /// <summary>
        /// Depends on a transaction already open on the connection. The cleanup runs before the
        /// lock-removal query, and both run before CurrentTransaction.Commit, so they commit
        /// together with earlier calls made on that connection.
        /// </summary>
        public void Commit()
        {
            DeleteOldOperations(operation);

            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.removeLocksForOperationsQuery);
            queryBuilder.AddParameter("$operationTable", operationTable.TableName);
            queryBuilder.AddParameter("$lockingGuid", lockingGuid.ToString("B").SingleQuote());

            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
            dbConnection.CurrentTransaction.Commit();
        }
        #endregion

        #region Helper Methods

        void DeleteOldOperations(PasswordOperationEntry currentOperation)
        {
            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteOldLockedOperationsQuery);
            queryBuilder.AddParameter("$operationTable", operationTable.TableName);
            queryBuilder.AddParameter("$lockingGuid", lockingGuid.ToString("B").SingleQuote());
            queryBuilder.AddParameter("$id", currentOperation.Id.ToString());

            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
        }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// Disposes the connection passed to the constructor, so a processor must not be given a
        /// connection that is still needed elsewhere.
        /// </summary>
        public void Dispose()
        {
            ExceptionUtils.TryDispose(dbConnection);
        }

        #endregion
    }
}
