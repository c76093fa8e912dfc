/*
 * Runs a fixed set of executables at the same time and returns only when all of them have ended.
 * Every item except the last gets its own thread, and the last one runs on the calling thread. If
 * any item fails to start or throws, the error is recorded and Stop is passed on to every item.
 * After all threads are joined, Execute rethrows the recorded error. The error field is shared by
 * all worker threads and by the caller.
 */
#region using ...

using System.Collections.Generic;
using System;
using System.Threading;

using NLog;
#endregion

namespace Torritix.QuickConnect.Server.Execution.ExecutionBase
{
    class ParallelExecutor<TExecutable> : ExecutionBaseImpl
        where TExecutable : class, IExecutionBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Written by whichever item fails. If several items fail, only the last write survives,
        /// and it is the one Execute rethrows.
        /// </summary>
        private Exception error;
        private readonly List<TExecutable> executablesToExecute = new List<TExecutable>();
        private readonly List<Thread> threads = new List<Thread>();

        public ParallelExecutor(IEnumerable<TExecutable> items)
        {
            executablesToExecute.AddRange(items);
        }

        public override void Execute()
        {
            // Starting an item lags one step behind the loop, so the final item is never given a
            // thread. With items A and B, A starts on a new thread when the loop reaches B, and B
            // then runs inline below.
            TExecutable previousExecutable = default(TExecutable);
            foreach (var executable in executablesToExecute)
            {
                // Once a stop has been requested, no further item is started. Items that already
                // run are left to react to their own Stop.
                if (shouldStop)
                {
                    break;
                }
                if (previousExecutable != null)
                {
                    try
                    {
                        Thread thread = new Thread(ExecuteItem);
                        thread.Start(previousExecutable);
                        threads.Add(thread);
                    }
                    catch (Exception ex)
                    {
                        // A thread that cannot start records the error and stops every item,
                        // including those already running, so the join below does not wait on work
                        // that is still in progress.
                        error = ex;
                        log.DebugException(String.Format("failed to start {0}", previousExecutable.ToString()), ex);
                        Stop();
                        break;
                    }
                } // if (previousExecutable != null)
                previousExecutable = executable;
            } // foreach (var executable in executablesToExecute)

            // The inline run is skipped after a stop. With an empty item list, previousExecutable
            // stays null and nothing runs.
            if (previousExecutable != null && !shouldStop)
            {
                ExecuteItem(previousExecutable);
            } // if (previousExecutable != null)

            // The join covers every started thread, even after a stop, so the caller never sees
            // Execute return while one of these items is still running.
            foreach (var thread in threads)
            {
                thread.Join();
            }

            if (error != null)
            {
                throw error;
            }
        }
 
        /// <summary>
        /// Stop reaches every item in the list, including items not yet started and items already
        /// finished.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            foreach (var item in executablesToExecute)
            {
                log.Debug("Stop: {0}", item.ToString()); 
                item.Stop();
            }
        }

        protected virtual void OnPreExecute(TExecutable item)
        {
            log.Debug("Execute: {0}", item.ToString());
        }

        protected virtual void OnPostExecute(TExecutable item)
        {
            log.Debug("Execution finished: {0}", item.ToString());
        }
 
        /// <summary>
        /// The parameter is typed object so the method can serve as a thread start. OnPostExecute
        /// sits in finally, so it is paired with OnPreExecute even when OnPreExecute or Execute
        /// throws.
        /// </summary>
        private void ExecuteItem(object item)
        {
            var executable = (TExecutable) item;
            try
            {
                OnPreExecute(executable);

                executable.Execute();
            }
            catch (Exception ex)
            {
                error = ex;
                log.DebugException(
                    String.Format("{0} execution failed", executable.ToString()), ex);
                // A failure in one item stops all of its sibling items as well.
                Stop();
            }
            finally
            {
                OnPostExecute(executable);
            }
        }
    }
}
