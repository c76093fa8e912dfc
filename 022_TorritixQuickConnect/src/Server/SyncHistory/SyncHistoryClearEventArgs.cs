/*
 * Event data for one stage of a sync history clear run: started, failed or finished. It carries
 * the settings of the run, the local time the event was created and, on failure, an error message.
 * The static factories fill the time and status so callers only pass settings.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    internal class SyncHistoryClearEventArgs : EventArgs
    {
        #region Nested types

        /// <summary>
        /// Lifecycle stage a handler can switch on; only Error comes with an ErrorMessage.
        /// </summary>
        public enum ExecutionStatuses
        {
            /// <summary>
            /// Started execution 
            /// </summary>
            Start,

            /// <summary>
            /// Error while executing is occured
            /// </summary>
            Error,

            /// <summary>
            /// Execution is finished
            /// </summary>
            Finished
        }

        #endregion Nested types

        public ClearSyncHistorySettings Settings { get; private set; }
        public ExecutionStatuses ExecutionStatus { get; private set; }
        public DateTime DateTime { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// All properties have private setters, so values are fixed once this constructor runs.
        /// </summary>
        public SyncHistoryClearEventArgs(ClearSyncHistorySettings settings, DateTime dateTime, ExecutionStatuses executionStatus, string errorMessage)
        {
            Settings = settings;
            ExecutionStatus = executionStatus;
            DateTime = dateTime;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// DateTime.Now here resolves to the System.DateTime type, not the property of the same
        /// name, and gives local time.
        /// </summary>
        public static SyncHistoryClearEventArgs CreateStartArgs(ClearSyncHistorySettings settings)
        {
            return new SyncHistoryClearEventArgs(settings, DateTime.Now, ExecutionStatuses.Start, null);
        }

        public static SyncHistoryClearEventArgs CreateFinishedArgs(ClearSyncHistorySettings settings)
        {
            return new SyncHistoryClearEventArgs(settings, DateTime.Now, ExecutionStatuses.Finished, null);
        }

        public static SyncHistoryClearEventArgs CreateErrorArgs(ClearSyncHistorySettings settings, string errorMessage)
        {
            // The message is stored as given, so a null or empty errorMessage is kept as is.
            return new SyncHistoryClearEventArgs(settings, DateTime.Now, ExecutionStatuses.Error, errorMessage);
        }
    }
}
