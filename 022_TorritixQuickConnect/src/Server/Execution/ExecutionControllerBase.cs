/*
 * Keeps a registry of the runs in progress and runs each executor on its own thread. StartRun
 * registers the executor under the lock, refusing a second run of the same item or any run once a
 * shutdown has begun, and then starts a thread. That thread deregisters the executor when it ends,
 * whether it succeeded or failed. StopRun finds an executor by run id and stops it. StopAllRuns
 * stops them all and hands back an event that is set once the registry is empty. Subclasses supply
 * the executor and the two ids it is indexed by.
 */
#region using ...

using System;
using System.Collections.Generic;
using System.Threading;

using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServerCommon.Properties;

using NLog;

#endregion

namespace Torritix.QuickConnect.Server.Execution
{
    internal abstract class ExecutionControllerBase<TExecutor, TRunContext>
        where TExecutor: IExecutionBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region Public methods

        /// <summary>
        /// StartRun returns once the thread has started. Refusals from PrepareForStart reach the
        /// caller, but failures during execution are only logged by ExecuteThread.
        /// </summary>
        public void StartRun(TRunContext runContext)
        {
            log.Debug("{");
            try
            {
                TExecutor executor = PrepareForStart(runContext);
                try
                {
                    Thread thread = new Thread(ExecuteThread);
                    thread.Start(executor);
                }
                catch (Exception ex)
                {
                    log.WarnException("StartRun failed!", ex);
                    // If the thread cannot start, the registration is undone so the item can be
                    // started again and a pending StopAllRuns wait can still complete.
                    lock (this)
                    {
                        nowRunningItems.Remove(GetExecutedItemId(executor));
                        nowRunningExecutors.Remove(GetRunId(executor));
                        CheckIsLastRun();
                    }

                    throw;
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void StopRun(long runId)
        {
            log.Debug("{");
            try
            {
                TExecutor mappingExecutionController;
                lock (this)
                {
                    // Only the lookup happens under the lock. Stop is called after the lock has
                    // been released.
                    nowRunningExecutors.TryGetValue(runId, out mappingExecutionController);
                }
                if (mappingExecutionController != null)
                {
                    mappingExecutionController.Stop();
                }
                else
                {
                    log.Debug("Executor for RunId='{0}' is not found!", runId.ToString());
                }
            }
            catch (Exception ex)
            {
                // StopRun never throws. Both an unknown run id and a failing Stop are only logged.
                log.WarnException("Stop operation failed!", ex);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public WaitHandle StopAllRuns()
        {
            log.Debug("{");
            try
            {
                lock (this)
                {
                    foreach (var executor in nowRunningExecutors.Values)
                    {
                        executor.Stop();
                    }
                    // If nothing is running, the event is created already set. Otherwise
                    // CheckIsLastRun sets it when the last executor deregisters. Because the field
                    // stays non-null afterwards, PrepareForStart refuses every later start.
                    stopAllRunsEvent = new ManualResetEvent(nowRunningExecutors.Count == 0);
                    return stopAllRunsEvent;
                }
            }
            finally
            {
                log.Debug("}");
            }
        }
        #endregion

        #region protected methods

        protected virtual void OnPreExecute(TExecutor executor)
        {
            log.Debug("Execute: {0}", executor.ToString());
        }

        protected virtual void OnPostExecute(TExecutor executor)
        {
            log.Debug("Execution finished: {0}", executor.ToString());
        }

        protected abstract TExecutor CreateExecutor(TRunContext runContext);

        protected abstract long GetRunId(TExecutor executor);

        protected abstract Guid GetExecutedItemId(TExecutor executor);

        protected abstract String GetAlreadyRunningStringError(TExecutor executor);
        #endregion

        #region private methods
        /// <summary>
        /// Callers must hold the lock, since it reads the shared registry.
        /// </summary>
        private void CheckIsLastRun()
        {
            if (stopAllRunsEvent != null && nowRunningExecutors.Count == 0)
            {
                stopAllRunsEvent.Set();
            }
        }

        /// <summary>
        /// Checking for a shutdown, creating the executor, checking for a duplicate and registering
        /// both maps all happen under one lock. Two concurrent starts for the same item therefore
        /// cannot both pass the duplicate check.
        /// </summary>
        private TExecutor PrepareForStart(TRunContext runContext)
        {
            lock (this)
            {
                if (stopAllRunsEvent != null)
                {
                    throw new QcServiceException(ErrorStrings.ServiceStops);
                }
                var executor = CreateExecutor(runContext);
                var executedItemId = GetExecutedItemId(executor);
                if (nowRunningItems.ContainsKey(executedItemId))
                {
                    throw new AlreadyRunningException(GetAlreadyRunningStringError(executor));
                }
                var runId = GetRunId(executor);
                nowRunningItems.Add(executedItemId, runId);
                nowRunningExecutors.Add(runId, executor);
                return executor;
            }
        }

        private void ExecuteThread(object executorObj)
        {
            log.Debug("{");
            var mappingExecutionController = (TExecutor) executorObj;
            try
            {
                OnPreExecute(mappingExecutionController);

                mappingExecutionController.Execute();
            }
            catch (Exception ex)
            {
                log.WarnException("Execution failed!", ex);
            }
            finally
            {
                OnPostExecute(mappingExecutionController);

                // Deregistration runs in finally, so an executor that throws still frees its item
                // for the next start.
                lock (this)
                {
                    nowRunningItems.Remove(GetExecutedItemId(mappingExecutionController));
                    nowRunningExecutors.Remove(GetRunId(mappingExecutionController));
                    CheckIsLastRun();
                }
                log.Debug("}");
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Maps each run id to its executor, so StopRun and StopAllRuns can reach it.
        /// </summary>
        private readonly Dictionary<long, TExecutor> nowRunningExecutors = new Dictionary<long, TExecutor>();
        /// <summary>
        /// Maps each executed item to its run id, which allows at most one run per item at a time.
        /// </summary>
        private readonly Dictionary<Guid, long> nowRunningItems = new Dictionary<Guid, long>();
        /// <summary>
        /// Null until StopAllRuns is called. A non-null value marks the controller as shutting
        /// down.
        /// </summary>
        private ManualResetEvent stopAllRunsEvent;
        #endregion
    }
}
