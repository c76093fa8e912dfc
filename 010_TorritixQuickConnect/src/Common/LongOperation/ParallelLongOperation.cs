/*
 * Runs a list of child operations concurrently: every child except the last gets its own new
 * thread, the last runs on the calling thread, and Execute then joins all started threads. A
 * child's exception is logged and recorded. With stopOnError the operation also stops itself,
 * which prevents further children from starting, and rethrows the recorded exception after the
 * joins.
 */
namespace Torritix.QuickConnect.Common.LongOperation {
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// This operation executes its children in parallel. 
    /// Disadvantage is starting thread each time, but advantage is threads are closed at appropriate checkpoints.
    /// </summary>
    public class ParallelLongOperation : LongOperation {

        #region logger
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger(); 
        #endregion

        /// <summary>
        /// Holds the last exception caught from any child; it is thrown only when stopOnError is
        /// set.
        /// </summary>
        private Exception error;
        private bool stopOnError;

        public ParallelLongOperation()
            : this(new LongOperation[0]) {
        }

        public ParallelLongOperation(IEnumerable<LongOperation> items)
            : this(items, false) {
        }

        private readonly List<LongOperation> itemsExecute = new List<LongOperation>();
        private readonly List<Thread> threads = new List<Thread>();

        public ParallelLongOperation(IEnumerable<LongOperation> items, bool stopOnError) {
            this.stopOnError = stopOnError;
            itemsExecute.AddRange(items);
        }

        public List<LongOperation> ItemsToExecute {
            get { return itemsExecute; }
        }

        public void AddItem(LongOperation item) {
            itemsExecute.Add(item);
        }

        public override void Execute() {
            LongOperation itemToExecute = null;
            // Starting lags one item behind: for A, B, C, child A starts on B's turn, B starts on
            // C's turn, and C runs inline after the loop.
            foreach (LongOperation item in itemsExecute) {
                if (this.ShouldStop) {
                    break;
                }
                if (itemToExecute != null) {
                    try {
                        Thread t = new Thread(new ParameterizedThreadStart(ExecuteItem));
                        threads.Add(t);
                        t.Start(itemToExecute);
                    } catch (Exception) {
                        // Marks this operation stopped before the thread-start failure propagates.
                        Stop();
                        throw;
                    }
                }
                itemToExecute = item;
            }

            // This is skipped when stopped, so a stop during the loop also keeps the last child
            // from running.
            if (itemToExecute != null && !ShouldStop) {
                ExecuteItem(itemToExecute);
            }

            foreach (Thread t in threads) {
                t.Join();
            }

            if (error != null && stopOnError) {
                throw error;
            }
        }

        private void ExecuteItem(object item) {
            try {
                ((LongOperation)item).Execute();
            } catch (Exception ex) {
                log.ErrorException(string.Empty,ex);
                error = ex;
                if (stopOnError) {
                    Stop();
                }
            }
        }
    }
}
