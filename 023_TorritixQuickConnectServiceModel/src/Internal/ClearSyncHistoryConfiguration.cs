/*
 * Pairs the schedule for clearing sync history with the clearing settings as a data contract; the
 * private setters are filled by the constructor, or by DataContractSerializer without it.
 */
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class ClearSyncHistoryConfiguration
    {
        public ClearSyncHistoryConfiguration(ScheduleSettings scheduleSettings, ClearSyncHistorySettings clearSettings)
        {
            ScheduleSettings = scheduleSettings;
            ClearSettings = clearSettings;
        }


        [DataMember]
        public ScheduleSettings ScheduleSettings { get; private set; }

        [DataMember]
        public ClearSyncHistorySettings ClearSettings { get; private set; }
    }
}
