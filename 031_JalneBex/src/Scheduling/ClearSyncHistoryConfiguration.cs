using System.Runtime.Serialization;
using JalneBex.Common.Configuration;

namespace JalneBex.Scheduling
{
    /// <summary>
    /// Represents the Clear Sync History schedule entry configuration class
    /// </summary>
    [DataContract]
    public class ClearSyncHistoryConfiguration
    {
        #region Constructors

        /// <summary>
        /// Initializes new instance of <see cref="ClearSyncHistoryConfiguration"/> class with given parameters <paramref name="scheduleSettings"/>, <paramref name="clearSettings"/>
        /// </summary>
        /// <param name="scheduleSettings"></param>
        /// <param name="clearSettings"></param>
        public ClearSyncHistoryConfiguration(ScheduleSettings scheduleSettings, ClearSyncHistorySettings clearSettings)
        {
            // Both settings are stored as given, without null checks.
            ScheduleSettings = scheduleSettings;
            ClearSettings = clearSettings;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the schedule settings
        /// </summary>
        [DataMember]
        public ScheduleSettings ScheduleSettings { get; private set; }

        /// <summary>
        /// Gets the clear sync history settings
        /// </summary>
        [DataMember]
        public ClearSyncHistorySettings ClearSettings { get; private set; }

        #endregion
    }
}
