/*
 * Declares fetch and delete by Guid id, and save of a whole object, for clear-sync-history
 * settings.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IClearSyncHistorySettingsManager
    {
        ClearSyncHistorySettings GetClearSyncHistorySettings(Guid id);

        void SaveClearSyncHistorySettings(ClearSyncHistorySettings settings);

        void DeleteClearSyncHistorySettings(Guid id);
    }
}
