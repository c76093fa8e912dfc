/*
 * Provides the context for applying the changes of an existing mapping run. The caller hands in
 * the history run, and the run configuration is read from that run's execution storage, which is
 * looked up by run id on first use and cached.
 */
using System;

using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.SyncHistory;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.MappingExecution
{
    internal class MappingRunContextForApply : MappingRunContextBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IMappingSyncHistoryRun syncHistoryRun;
        private IMappingExecutionStorage executionStorage;

        /// <summary>
        /// Only the history run is taken here. ExecutionStorageManager must be set before
        /// ExecutionStorage or RunConfiguration is read.
        /// </summary>
        public MappingRunContextForApply(IMappingSyncHistoryRun syncHistoryRun)
        {
            this.syncHistoryRun = syncHistoryRun;
        }

        public override ExecutionMode Mode
        {
            get
            {
                return ExecutionMode.ApplyChanges;
            }
        }

        public override IMappingExecutionStorage ExecutionStorage
        {
            get
            {
                if (executionStorage == null)
                {
                    lock (this)
                    {
                        if (executionStorage == null)
                        {
                            executionStorage = GetExecutionStorage();
                        }
                    }
                }

                return executionStorage;
            }
        }

        #region Protected members

        protected override IMappingSyncHistoryRun MappingSyncHistoryRun
        {
            get
            {
                return syncHistoryRun;
            }
        }

        protected override IMappingRunConfiguration RunConfiguration
        {
            get
            {
                // Every read goes through ExecutionStorage, so the first one triggers the storage
                // lookup and can throw if the storage is missing.
                return ExecutionStorage.RunConfiguration;
            }
        }

        #endregion

        private IMappingExecutionStorage GetExecutionStorage()
        {
            IMappingExecutionStorage mappingExecutionStorage = ExecutionStorageManager.GetMappingExecutionStorage(RunId);
            if (mappingExecutionStorage == null)
            {
                // A missing storage is an error here rather than something to create, because the
                // configuration for this run comes only from that storage.
                throw new InvalidOperationException(string.Format("Execution storage for RunId: '{0}' is not found.", RunId));
            }

            return mappingExecutionStorage;
        }
    }
}
