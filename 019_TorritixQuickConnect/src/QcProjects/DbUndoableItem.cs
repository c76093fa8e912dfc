namespace Torritix.QuickConnect.QcProjects
{
    using System;
    using System.Collections.Generic;
    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.QcDbConnection;
    using NLog;

    /// <summary>
    /// Owns the transactions' connections; Dispose closes them whether or not Commit ran.
    /// </summary>
    public class DbUndoableItem : IDisposable
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private List<IQcDbTransaction> transactions = new List<IQcDbTransaction>();

        internal DbUndoableItem(IList<IQcDbTransaction> transactions)
        {
            this.transactions.AddRange(transactions);
        }

        /// <summary>
        /// Each commit is tried on its own, so one failure is logged and the rest are still
        /// committed.
        /// </summary>
        public void Commit()
        {
            for (int i = 0; i < transactions.Count; i++)
            {
                ExceptionUtils.TryExecute(() => transactions[i].Commit(), ex => log.ErrorException("Can't Commit transaction", ex));
            }
        }

        public void Dispose()
        {
            foreach (var transaction in transactions)
            {
                ExceptionUtils.TryDispose(transaction.Connection);
            }
        }
    }
}
