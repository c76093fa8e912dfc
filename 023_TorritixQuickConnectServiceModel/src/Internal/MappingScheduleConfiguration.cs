/*
 * Carries, as a data contract, the schedule for one mapping, identified by the Guid of a linked
 * connections pair and the Guid of a linked object types pair.
 */
using System;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class MappingScheduleConfiguration
    {
        public MappingScheduleConfiguration(Guid connectionsPairId, Guid typesPairId, ScheduleSettings scheduleSettings)
        {
            LinkedConnectionsPairId = connectionsPairId;
            LinkedObjectTypesPairId = typesPairId;
            Settings = scheduleSettings;
        }


        [DataMember]
        public Guid LinkedConnectionsPairId { get; private set; }

        [DataMember]
        public Guid LinkedObjectTypesPairId { get; private set; }

        [DataMember]
        public ScheduleSettings Settings { get; private set; }
    }
}
