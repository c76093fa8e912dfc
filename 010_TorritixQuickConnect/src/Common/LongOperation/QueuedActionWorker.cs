/*
 * Runs queued LongOperations one after another in a background run started through delegate
 * BeginInvoke. A repeated request for an equal operation that is already queued does not add a new
 * entry; it only raises that entry's count. AppendWorkQueue enqueues an item and starts a run if
 * none is active, the run drains the queue, and its completion callback starts a new run for items
 * that arrived late. Close stops the shared worker operation, which every executed operation
 * receives as parent, and then waits for the current run to end. QueuedActionWorker fixes one
 * operation and forwards its calls to a private instance.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting.Messaging;

    /// <summary>
    /// Executes supplied action in a queue inside a separate thread.
    /// </summary>
    public class QueuedActionWorker {
        private LongOperation action;
        private QueuedActionWorkerForDifferentOperation worker;

        public QueuedActionWorker(LongOperation action) {
            this.action = action;
            worker = new QueuedActionWorkerForDifferentOperation();
        }

        public void AppendWorkQueue() {
            worker.AppendWorkQueue(action);
        }

        public void FreeWorkQueue() {
            worker.FreeWorkQueue();
        }

        public void Close() {
            worker.Close();
        }

        public int QueueLength {
            get {
                return worker.QueueLength;
            }
        }

        public bool IsActive {
            get {
                return worker.IsActive;
            }
        }
    }

    public class QueuedActionWorkerForDifferentOperation {

        #region logger
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger(); 
        #endregion

        private LongOperation workerOperation; //to be able to stop operation in execution
        private Queue<QueueItem> actions;
        private IAsyncResult threadState;

        public QueuedActionWorkerForDifferentOperation() {
            this.threadState = null;
            this.workerOperation = new LongOperation(); //acts as first one only supported is ShouldStop
            actions = new Queue<QueueItem>();
        }

        public void AppendWorkQueue(LongOperation action) {
            // An operation that is already stopped is not queued.
            if (action.ShouldStop) {
                return;
            }
            lock (this) {
                // Duplicates are found through LongOperation.Equals; a match only raises its
                // request count.
                var item = actions.FirstOrDefault(i => i.Action.Equals(action));
                if (item == null) {
                    item = new QueueItem() { Action = action, QueryLength = 1 };
                    actions.Enqueue(item);
                } else {
                    item.QueryLength++;
                }

                // A non-null threadState marks an active run, which will pick up the new item.
                if (threadState == null) {
                    StartThread();
                }
            }
        }

        /// <summary>
        /// Close the instance and sub-thread
        /// </summary>
        public void Close() {
            workerOperation.Stop();
            IAsyncResult state;
            lock (this) {
                state = threadState;
            }
            if (state != null) {
                // Blocks until the current background run ends; the lock is not held meanwhile.
                state.AsyncWaitHandle.WaitOne();
                state.AsyncWaitHandle.Close();
                lock (this) {
                    // Cleared only if no newer run replaced this one during the wait.
                    if (threadState == state) {
                        threadState = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stays true once Close has been called, because workerOperation is only ever stopped.
        /// </summary>
        public bool IsClosed {
            get {
                return workerOperation.ShouldStop;
            }
        }

        public int QueueLength {
            get {
                int res;
                lock (this) {
                    res = actions.Count;
                }
                return res;
            }
        }

        public void FreeWorkQueue() {
            lock (this) {
                actions.Clear();
            }
        }

        public bool IsActive {
            get {
                bool res;
                lock (this) {
                    res = threadState != null;
                }
                return res;
            }
        }

        private void StartThread() {
            lock (this) {
                try {
                    // The run executes on a thread-pool thread, and OnActionComplete fires when
                    // ActionWrapper returns.
                    threadState = new Action(ActionWrapper).BeginInvoke(OnActionComplete, null);
                } catch (Exception e) {
                    log.DebugException(string.Empty,e);
                }
            }
        }

        private void OnActionComplete(IAsyncResult result) {
            try {
                Action action = (Action)((AsyncResult)result).AsyncDelegate;
                action.EndInvoke(result);
            } catch (Exception ex) {
                log.ErrorException(string.Empty,ex);
            }

            // An item appended after the loop ended but before threadState was cleared found the
            // run still marked active, so a new run is started for it here.
            lock (this) {
                threadState = null;
                if (!this.workerOperation.ShouldStop && this.QueueLength > 0) {
                    StartThread();
                }
            }
        }

        private void ActionWrapper() {
            while (!this.workerOperation.ShouldStop && this.QueueLength > 0) {
                QueueItem item;
                lock (this) {
                    item = actions.Dequeue();               
                }
                // Trimming happens before execution, so a request that arrives while the operation
                // runs either joins the re-queued entry or queues a new one.
                TrimWorkQueue(item);
                // Passing workerOperation as parent makes the running operation's ShouldStop true
                // once Close is called.
                item.Action.Execute(this.workerOperation);
            }
        }

        /// <summary>
        /// Cleans current work queue, putting an action previously in the queue back in the line
        /// </summary>
        private void TrimWorkQueue(QueueItem item) {
            lock (this) {
                // Counts collapse: 1 becomes 0 and the item leaves the queue; 3 becomes 2, is
                // reset to 1 and re-queued at the back, so the operation runs once more later.
                if (item.QueryLength > 0) {
                    item.QueryLength--;
                }
                if (item.QueryLength > 0) { //same as only one in the queue
                    item.QueryLength = 1;
                    actions.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Pairs an operation with the number of pending requests for it.
        /// </summary>
        private class QueueItem {
            public LongOperation Action;
            public int QueryLength;
        }
    }
}
