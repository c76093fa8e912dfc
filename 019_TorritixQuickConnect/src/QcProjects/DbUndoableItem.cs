/*
 * Holds the open transactions produced by a batch of database actions, so the caller can commit
 * them in sequence and then release their connections by disposing.
 */
namespace Torritix.QuickConnect.QcProjects
{
    using System;
    using System.Collections.Generic;
    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.QcDbConnection;
    using NLog;

    public class DbUndoableItem : IDisposable
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private List<IQcDbTransaction> transactions = new List<IQcDbTransaction>();

        /// <summary>
        /// Copies the given transactions into its own list, keeping their order for Commit.
        /// </summary>
        internal DbUndoableItem(IList<IQcDbTransaction> transactions)
        {
            this.transactions.AddRange(transactions);
        }

        /// <summary>
        /// Commits run in order; the first failure is logged and rethrown, so later transactions
        /// stay uncommitted and are dropped on Dispose.
        /// </summary>
        public void Commit()
        {
            for (int i = 0; i < transactions.Count; i++)
            {
                try
                {
                    transactions[i].Commit();
                }
                catch (Exception ex)
                {
                    log.ErrorException("Can't Commit transaction", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Disposes the connection behind each transaction, whether or not Commit ran or succeeded;
        /// nothing is committed here.
        /// </summary>
        public void Dispose()
        {
            foreach (var transaction in transactions)
            {
                ExceptionUtils.TryDispose(transaction.Connection);
            }
        }
    }
}
