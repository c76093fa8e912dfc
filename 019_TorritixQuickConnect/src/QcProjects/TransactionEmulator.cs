/*
 * Emulates rollback for non-transactional steps: each Execute runs an operation and records its
 * undo action. After any failed Execute, Dispose runs the recorded undos newest first.
 */
namespace Torritix.QuickConnect.QcProjects
{
    using System;
    using System.Collections.Generic;
    using NLog;

    public class TransactionEmulator : IDisposable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private List<TransactionEmulatorItem> items = new List<TransactionEmulatorItem>();
        private bool wasException;

        public void Execute(Action operation)
        {
            Execute(operation, null, string.Empty);
        }

        public void Execute(Action operation, Action undoOperation, string undoOperationFailed)
        {
            try
            {
                // The entry is added with no undo before the operation runs, so a step that throws
                // is never itself undone.
                TransactionEmulatorItem item = new TransactionEmulatorItem
                {
                    UndoOperation = null,
                    UndoOperationFailed = undoOperationFailed
                };
                items.Add(item);

                operation();

                // if success, register undoOperation in item
                item.UndoOperation = undoOperation;
            }
            catch
            {
                wasException = true;
                throw;
            }
        }

        public void Dispose()
        {
            // Without a failure, Dispose does nothing. Example: if A and B succeed and C throws,
            // B's undo runs, then A's, and C's entry is skipped.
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
                catch (Exception ex)
                {
                    // A failing undo is logged with the step's message, and the loop continues
                    // with the earlier steps.
                    log.ErrorException(item.UndoOperationFailed, ex);
                }
            }
        }

        private class TransactionEmulatorItem
        {
            public Action UndoOperation { get; set; }

            public string UndoOperationFailed { get; set; }
        }
    }
}
