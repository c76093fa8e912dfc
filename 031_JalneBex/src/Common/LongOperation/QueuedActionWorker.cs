/*
 * Runs queued LongOperation actions one at a time on a background worker started through delegate
 * BeginInvoke. Appending an action that Equals one already waiting only raises that entry's
 * request count. Each dequeue collapses any extra requests into a single rerun at the back of the
 * queue. The queue, the counts and threadState are guarded by lock(this). OnActionComplete
 * restarts the worker when items arrived after its loop ended, and Close stops the shared
 * workerOperation and waits for the running batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using NLog;

namespace JalneBex.Common.LongOperation
{
    /// <summary>
    /// Binds one fixed action to its own worker, so every AppendWorkQueue call requests another run
    /// of that same action.
    /// </summary>
    public class QueuedActionWorker
    {
        LongOperation action;

        QueuedActionWorkerForDifferentOperation worker;

        public QueuedActionWorker(LongOperation action)
        {
            this.action = action;
            worker = new QueuedActionWorkerForDifferentOperation();
        }

        public void AppendWorkQueue()
        {
            worker.AppendWorkQueue(action);
        }

        public void FreeWorkQueue()
        {
            worker.FreeWorkQueue();
        }

        public void Close()
        {
            worker.Close();
        }

        public int QueueLength { get { return worker.QueueLength; } }

        public bool IsActive { get { return worker.IsActive; } }
    }

    public class QueuedActionWorkerForDifferentOperation
    {
        private class QueueItem
        {
            public LongOperation Action;
            /// <summary>
            /// Number of runs requested for this entry since it was queued or last requeued.
            /// </summary>
            public int QueryLength;
        }

        private LongOperation workerOperation;
        private Queue<QueueItem> actions;
        /// <summary>
        /// Non-null while a worker run is scheduled or running. AppendWorkQueue starts a new run
        /// only when it is null.
        /// </summary>
        private IAsyncResult threadState;

        public QueuedActionWorkerForDifferentOperation()
        {
            threadState = null;
            workerOperation = new LongOperation();
            actions = new Queue<QueueItem>();
        }

        public void AppendWorkQueue(LongOperation action)
        {
            // An action whose ShouldStop is already set is dropped instead of queued.
            if (action.ShouldStop) return;
            lock(this)
            {
                var actionAlikeItems = actions
                    .FirstOrDefault( i => i.Action.Equals(action));
                if (actionAlikeItems == null)
                {
                    actionAlikeItems = new QueueItem {Action = action, QueryLength = 1};
                    actions.Enqueue(actionAlikeItems);
                }
                else
                {
                    actionAlikeItems.QueryLength++;
                }
                if (threadState == null)
                {
                    StartThread();
                }
            }
        }

        public void Close()
        {
            workerOperation.Stop();
            IAsyncResult state;
            lock(this)
            {
                state = threadState;
            }
            if (state != null)
            {
                // Waits outside the lock, which the worker and OnActionComplete also take.
                state.AsyncWaitHandle.WaitOne();
                state.AsyncWaitHandle.Close();
                lock(this)
                {
                    // Clears threadState only if it still refers to the run that was awaited.
                    if (threadState == state) threadState = null;
                }
            }
        }

        public bool IsClosed { get { return workerOperation.ShouldStop; } }

        public int QueueLength
        {
            get
            {
                lock(this)
                {
                    return actions.Count;
                }
            }
        }

        // Free Work Queue
        public void FreeWorkQueue()
        {
            lock(this)
            {
                // Drops waiting entries only. An action already dequeued and running is not
                // interrupted.
                actions.Clear();
            }
        }

        public bool IsActive { get { lock (this) { return threadState != null; } } }

        private void StartThread()
        {
            lock (this)
            {
                try
                {
                    threadState = (new Action(ActionWrapper)).BeginInvoke(OnActionComplete, null);
                }
                catch (Exception ex)
                {
                    // A failed BeginInvoke leaves threadState null, so the next AppendWorkQueue
                    // tries to start the worker again.
                    log.DebugException(string.Empty, ex);
                }
            }
        }

        private void OnActionComplete(IAsyncResult result)
        {
            try
            {
                var asyncDelegate = (Action)((AsyncResult)result).AsyncDelegate;
                // EndInvoke rethrows any exception that escaped ActionWrapper. It is caught and
                // logged so the restart check below still runs.
                asyncDelegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                log.ErrorException(string.Empty, ex);
            }

            lock (this)
            {
                threadState = null;
                // Catches items appended between the worker loop's last queue check and
                // threadState being cleared. During that window AppendWorkQueue saw a non-null
                // threadState and started nothing.
                if (!workerOperation.ShouldStop &&
                    QueueLength > 0)
                {
                    StartThread();
                }
            }
        }

        private void ActionWrapper()
        {
            while(!workerOperation.ShouldStop
                && QueueLength > 0)
            {
                QueueItem queueItem;
                lock(this)
                {
                    queueItem = actions.Dequeue();
                }
                TrimWorkQueue(queueItem);
                // Runs outside the lock and passes the shared workerOperation, so appends and
                // Close are not blocked while an action executes.
                queueItem.Action.Execute(workerOperation);
            }
        }

        /// <summary>
        /// Example: an item dequeued with QueryLength 3 drops to 2 and is requeued with 1. On its
        /// next dequeue it drops to 0 and is not requeued, so three requests give two runs.
        /// </summary>
        private void TrimWorkQueue(QueueItem item)
        {
            lock(this)
            {
                if (item.QueryLength > 0) item.QueryLength--;
                if(item.QueryLength > 0)
                {
                    item.QueryLength = 1;
                    actions.Enqueue(item);
                }
            }
        }

        static Logger log = LogManager.GetCurrentClassLogger();
    }

}
