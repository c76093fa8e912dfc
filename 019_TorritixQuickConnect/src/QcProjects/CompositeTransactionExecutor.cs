/*
 * Runs a batch of queued database actions, each on its own new connection inside a freshly begun
 * transaction, and hands back the still-uncommitted transactions as one DbUndoableItem. Callers
 * queue work with AddItem, call Execute, then commit or dispose the result. When any action
 * throws, every connection opened so far is disposed and the exception propagates.
 */
namespace Torritix.QuickConnect.QcProjects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.QcDbConnection;
    using NLog;

    internal class CompositeTransactionExecutor
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private List<ExecutionItem> items = new List<ExecutionItem>();

        private class ExecutionItem
        {
            public IQcDbConnectionProvider ConnectionProvider { get; set; }

            public Action<IQcDbConnection> ItemFunc { get; set; }
        }

        public void AddItem(IQcDbConnectionProvider connectionProvider, Action<IQcDbConnection> itemFunc)
        {
            items.Add(new ExecutionItem { ConnectionProvider = connectionProvider, ItemFunc = itemFunc });
        }

        public DbUndoableItem Execute()
        {
            List<IQcDbConnection> connections = new List<IQcDbConnection>();
            try
            {
                foreach (var item in items)
                {
                    connections.Add(ExecItem(item));
                }
                // Transactions are left open here; the returned item reaches the connections
                // through each transaction's Connection and disposes them.
                return new DbUndoableItem(connections.Select(c => c.CurrentTransaction).ToArray());
            }
            catch
            {
                foreach (var connection in connections)
                {
                    ExceptionUtils.TryDispose(connection);
                }
                throw;
            }
        }

        private IQcDbConnection ExecItem(ExecutionItem item)
        {
            IQcDbConnection conn = null;
            try
            {
                // A failure after the connection is created disposes it here, because Execute
                // never receives it and so cannot add it to its cleanup list.
                conn = item.ConnectionProvider.CreateDbConnection();
                conn.BeginTransaction();

                item.ItemFunc(conn);
                return conn;
            }
            catch
            {
                if (conn != null)
                {
                    ExceptionUtils.TryDispose(conn);
                }
                throw;
            }
        }
    }
}
