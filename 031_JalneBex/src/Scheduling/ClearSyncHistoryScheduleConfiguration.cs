/*
 * Binds a clear-sync-history settings id to one ScheduleSettings instance as a serializable data
 * contract.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.Scheduling
{
    [DataContract]
    public class ClearSyncHistoryScheduleConfiguration
    {
        /// <summary>
        /// Arguments are stored without checks, so an empty Guid or null settings pass through
        /// unchanged.
        /// </summary>
        public ClearSyncHistoryScheduleConfiguration(Guid clearSyncHistorySettingsId, ScheduleSettings scheduleSettings)
        {
            ClearSyncHistorySettingsId = clearSyncHistorySettingsId;
            Settings = scheduleSettings;
        }

        [DataMember]
        public Guid ClearSyncHistorySettingsId { get; private set; }

        [DataMember]
        public ScheduleSettings Settings { get; private set; }
    }
}
