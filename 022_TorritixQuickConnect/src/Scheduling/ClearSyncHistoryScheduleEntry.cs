using NLog;
using System;
using Torritix.QuickConnect.Scheduling;
using static Torritix.QuickConnect.Server.Managers;

namespace Torritix.QuickConnect.Scheduling
{
    /// <summary>
    /// This class provides functionality for the removing of sync history according with specified settings
    /// </summary>
    /// <example></example>
    class ClearSyncHistoryScheduleEntry : IScheduleEntry
    {
        /// <summary>
        /// Id of the settings for the clear sync history operation
        /// </summary>
        public Guid ClearSyncHistorySettingsId
        {
            get
            {
                return this.clearSyncHistorySettingsId;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clearSyncHistorySettingsId">Id of the settings for the clear sync history operation</param>
        /// <example></example>
        public ClearSyncHistoryScheduleEntry(Guid clearSyncHistorySettingsId)
        {
            // The entry is identified only by the settings id; Equals and GetHashCode depend on it
            // alone.
            log.Debug("Id: {0}", clearSyncHistorySettingsId);
            this.clearSyncHistorySettingsId = clearSyncHistorySettingsId;
        }

        /// <summary>
        /// Makes the removing
        /// </summary>
        /// <example></example>
        public void Execute()
        {
            log.Debug("{");
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("ClearSyncHistory from scheduler. Id: {0}", ClearSyncHistorySettingsId);
                }
                // Exceptions are logged as warnings and not rethrown, so a failed run does not
                // reach the scheduler and later runs still happen.
                ClearSyncHistoryManager.ClearSyncHistory(ClearSyncHistorySettingsId);
            }
            catch (Exception ex)
            {
                log.WarnException("Failed!", ex);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Defines whether two ClearSyncHistorySchedulerEntry are equal
        /// </summary>
        /// <param name="obj">Other object to compare to</param>
        /// <returns>if the objects are equal</returns>
        public override bool Equals(object obj)
        {
            // Two entries with the same settings id are equal, so the scheduler can treat a second
            // one for the same settings as a duplicate.
            ClearSyncHistoryScheduleEntry other = obj as ClearSyncHistoryScheduleEntry;
            if (other != null)
            {
                return other.ClearSyncHistorySettingsId.Equals(this.ClearSyncHistorySettingsId);
            }
            return false;
        }

        /// <summary>
        /// Returns a hash code for the ClearSyncHistorySchedulerEntry
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Uses the same id as Equals, which keeps hashing consistent with equality.
            return this.ClearSyncHistorySettingsId.GetHashCode();
        }

        /// <summary>
        /// String representation of the instance
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            return String.Format("ClearSyncHistoryScheduleEntry. clearSyncHistorySettingsId: {0}", this.ClearSyncHistorySettingsId);
        }

        readonly Guid clearSyncHistorySettingsId;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
