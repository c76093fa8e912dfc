/*
 * Processes one locked input record on a connection that the processor owns. Callers can save
 * password operations and delete the locked input records. They then call Commit, which runs a
 * cleanup query keyed by the record's id, removes the locks and commits the connection's current
 * transaction. Every query is built from a stored text template, with the table name and the
 * locking GUID substituted as text, and Dispose releases the connection.
 */
using System;
using JalneBex.QcProjects.QcPasswordService.Tables;
using JalneBex.PasswordService.Entries;
using JalneBex.QcProjects.Tables;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.TableManagers;
using JalneBex.QcProjects.Properties;
using JalneBex.QcProjects;
using JalneBex.Common;

namespace JalneBex.QcProjects.QcPasswordService
{
    internal class InputRecordProcessor : IInputRecordProcessor
    {
        #region Class members 

        /// <summary>
        /// These table definitions are used only for their TableName when filling queries and
        /// inserts.
        /// </summary>
        InputTable inputTable = new InputTable();
        PasswordOperationTable operationTable = new PasswordOperationTable();

        IQcDbConnection dbConnection;
        InputRecord inputRecord;

        /// <summary>
        /// Marks the rows covered by this processor's lock. It is substituted in the braced "B"
        /// format, {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}, wrapped in single quotes.
        /// </summary>
        Guid lockingGuid;
        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        #endregion
        #region Contructores

        internal InputRecordProcessor(InputRecord inputRecord, IQcDbConnection dbConnection, Guid lockingGuid)
        {
            this.dbConnection = dbConnection;
            this.inputRecord = inputRecord;
            this.lockingGuid = lockingGuid;
        }
        #endregion


        #region IInputRecordProcessor Members

        public InputRecord InputRecord
        {
            get
            {
                return inputRecord;
            }
        }


        /// <summary>
        /// Converts the entry with the operation table's converter and inserts it over the same
        /// connection that Commit later commits.
        /// </summary>
        public void SavePasswordOperation(PasswordOperationEntry passwordOperation)
        {
            Converter<PasswordOperationEntry, TableRecord> recordConverter = TableConverters.GetPasswordOperationToTableRecordConverter(operationTable);

            dbConnection.InsertTableRecord(operationTable.TableName, recordConverter(passwordOperation));
        }

        public void DeleteInputRecord()
        {
            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteLockedInputRecordsQuery);
            queryBuilder.AddParameter("$inputTable", inputTable.TableName);
            queryBuilder.AddParameter("$lockingGuid", lockingGuid.ToString("B").SingleQuote());

            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
        }

        /// <summary>
        /// Requires a transaction already open on the connection, since it commits
        /// CurrentTransaction instead of starting one. The cleanup and lock-removal queries run
        /// before that commit, so they are part of it.
        /// </summary>
        public void Commit()
        {
            DeleteOldOperations(inputRecord);

            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.removeLocksForInputRecordsQuery);
            queryBuilder.AddParameter("$inputTable", inputTable.TableName);
            queryBuilder.AddParameter("$lockingGuid", lockingGuid.ToString("B").SingleQuote());

            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
            dbConnection.CurrentTransaction.Commit();
        }
        #endregion

        #region Helper Methods

        void DeleteOldOperations(InputRecord currentInputRecord)
        {
            QueryBuilder queryBuilder = new QueryBuilder(PasswordServiceDbResources.deleteOldLockedInputRecordsQuery);
            queryBuilder.AddParameter("$inputTable", inputTable.TableName);
            queryBuilder.AddParameter("$lockingGuid", lockingGuid.ToString("B").SingleQuote());
            queryBuilder.AddParameter("$id", currentInputRecord.Id.ToString());

            dbConnection.ExecuteNonQuery(queryBuilder.GetParametrizedQuery());
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            ExceptionUtils.TryDispose(dbConnection);
        }

        #endregion
    }
}
