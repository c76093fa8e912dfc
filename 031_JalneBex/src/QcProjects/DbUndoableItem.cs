/*
 * Runs a batch of database actions, each on its own connection with an open transaction. It then
 * returns the uncommitted transactions, so the caller decides when to commit.
 * CompositeTransactionExecutor runs the collected provider and action pairs in order; if any step
 * throws, it disposes every connection opened so far and rethrows. DbUndoableItem then commits the
 * transactions in the same order, and its Dispose releases each connection.
 */
using JalneBex.Common;
using JalneBex.QcDbConnection;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalneBex.QcProjects
{
    internal class CompositeTransactionExecutor
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private class ExecutionItem
        {
            public IQcDbConnectionProvider ConnectionProvider { get; set; }
            public Action<IQcDbConnection> ItemFunc { get; set; }
        }

        private List<ExecutionItem> items = new List<ExecutionItem>();

        public void AddItem(IQcDbConnectionProvider connectionProvider, Action<IQcDbConnection> itemFunc)
        {
            items.Add(new ExecutionItem() { ConnectionProvider = connectionProvider, ItemFunc = itemFunc });
        }

        public DbUndoableItem Execute()
        {
            var connections = new List<IQcDbConnection>();
            try
            {
                foreach (var item in items)
                {
                    connections.Add(ExecItem(item));
                }
                // CurrentTransaction is the transaction begun in ExecItem; Dispose later reaches
                // each connection through the transaction's Connection.
                var undoableItem = new DbUndoableItem(connections.Select(c => c.CurrentTransaction).ToArray());
                return undoableItem;
            }
            catch
            {
                // Only connections from completed steps are listed here; the failing step already
                // disposed its own connection in ExecItem.
                foreach (var conn in connections)
                {
                    ExceptionUtils.TryDispose(conn);
                }
                throw;
            }
        }

        private IQcDbConnection ExecItem(ExecutionItem item)
        {
            IQcDbConnection connection = null;
            try
            {
                connection = item.ConnectionProvider.CreateDbConnection();
                // The transaction stays open on the connection and is collected later through
                // CurrentTransaction.
                var tr = connection.BeginTransaction();
                item.ItemFunc(connection);
                return connection;
            }
            catch
            {
                if (connection != null)
                {
                    ExceptionUtils.TryDispose(connection);
                }
                throw;
            }
        }
    }

    public class DbUndoableItem : IDisposable
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private List<IQcDbTransaction> transactions = new List<IQcDbTransaction>();


        internal DbUndoableItem(IList<IQcDbTransaction> transactions)
        {
            this.transactions.AddRange(transactions);
        }

        public void Commit()
        {
            // Commits run in order; the first failure is logged and rethrown, so later transactions
            // stay uncommitted and are dropped on Dispose.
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

        public void Dispose()
        {
            foreach (var t in transactions)
            {
                ExceptionUtils.TryDispose(t.Connection);
            }
        }
    }
}
