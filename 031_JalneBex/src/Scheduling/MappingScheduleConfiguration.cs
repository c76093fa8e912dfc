/*
 * Links a connections pair id and an object types pair id to one ScheduleSettings instance,
 * serialized as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.Scheduling
{
    [DataContract]
    public class MappingScheduleConfiguration
    {
        public MappingScheduleConfiguration(Guid connectionsPairId, Guid typesPairId, ScheduleSettings scheduleSettings)
        {
            LinkedConnectionsPairId  = connectionsPairId;
            LinkedObjectTypesPairId = typesPairId;
            Settings = scheduleSettings;
        }

        /// <summary>
        /// Private setters still get values on deserialization, because DataContractSerializer
        /// writes data members directly and does not call the constructor.
        /// </summary>
        [DataMember]
        public Guid LinkedConnectionsPairId { get; private set; }

        [DataMember]
        public Guid LinkedObjectTypesPairId { get; private set; }

        [DataMember]
        public ScheduleSettings Settings { get; private set; }
    }
}
