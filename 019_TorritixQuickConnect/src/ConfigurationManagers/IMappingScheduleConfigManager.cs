/*
 * Declares the contract for mapping schedules, each fetched by a connections-pair Guid together
 * with a types-pair Guid; schedules can also be saved, listed, or listed as active for one service
 * Guid.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IMappingScheduleConfigManager
    {
        MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId);

        void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig);

        MappingScheduleConfiguration[] GetAllMappingSchedules();

        MappingScheduleConfiguration[] GetActiveMappingSchedules(Guid forServiceId);
    }
}
