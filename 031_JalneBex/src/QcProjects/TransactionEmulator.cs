/*
 * Emulates rollback for operations that have no transaction. Each Execute runs an action and
 * records how to undo it. If any Execute threw, Dispose runs the recorded undo actions newest
 * first; if none threw, Dispose does nothing and the effects stay.
 */
using System;
using System.Collections.Generic;
using JalneBex.QcDbConnection;
using NLog;

namespace JalneBex.QcProjects
{
    public class TransactionEmulator : IDisposable
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private class TransactionEmulatorItem
        {
            public Action UndoOperation { get; set; }
            public string UndoOperationFailed { get; set; }
        }

        private List<TransactionEmulatorItem> items = new List<TransactionEmulatorItem>();
        private bool wasException = false;

        public void Execute(Action operation)
        {
            Execute(operation, null, string.Empty);
        }

        public void Execute(Action operation, Action undoOperation, string undoOperationFailed)
        {
            try
            {
                var item = new TransactionEmulatorItem();
                // The undo action is attached only after the operation succeeds, so the failing
                // step is not undone. For example, if A and B succeed and C throws, Dispose undoes
                // B and then A.
                item.UndoOperation = null;
                item.UndoOperationFailed = undoOperationFailed;
                items.Add(item);

                operation();

                item.UndoOperation = undoOperation;
            }
            catch
            {
                // The flag stays set, so steps that succeed after a caught failure are also undone
                // on Dispose.
                wasException = true;
                throw;
            }
        }
    
        public void Dispose()
        {
            if (wasException)
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    UndoOperation(items[i]);
                }
                items.Clear();
            }
        }

        private void UndoOperation(TransactionEmulatorItem item)
        {
            if (item.UndoOperation != null)
            {
                try
                {
                    item.UndoOperation();
                }
                catch (Exception e)
                {
                    // An undo failure is logged with the caller's message, and the remaining undo
                    // actions still run.
                    log.ErrorException(item.UndoOperationFailed, e);
                }
            }
        }
    }
}
