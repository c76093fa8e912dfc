/*
 * Declares the contract for clear-sync-history schedule configurations: fetch one by its settings
 * Guid, save one, list all, or list the active ones for a given service Guid.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IClearSyncHistoryScheduleManager
    {
        ClearSyncHistoryScheduleConfiguration GetClearSyncHistorySchedule(Guid clearSyncHistorySettingsId);

        void SaveClearSyncHistorySchedule(ClearSyncHistoryScheduleConfiguration scheduleConfig);

        ClearSyncHistoryScheduleConfiguration[] GetAllClearSyncHistorySchedules();

        ClearSyncHistoryScheduleConfiguration[] GetActivClearSyncHistorySchedules(Guid forServiceId);
    }
}
