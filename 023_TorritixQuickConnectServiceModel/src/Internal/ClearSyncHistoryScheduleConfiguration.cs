// ReSharper disable once CheckNamespace

using System;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Links a schedule to clear-history settings by their Guid rather than holding the settings
    /// object itself.
    /// </summary>
    [DataContract]
    public class ClearSyncHistoryScheduleConfiguration
    {
        /// <summary>
        /// Nothing is checked here; an empty Guid or a null schedule is stored as given.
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
