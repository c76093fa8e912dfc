using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;

namespace Torritix.QuickConnect.Scheduling
{
    /// <summary>
    /// Keeps the scheduler in step with the saved workflow, mapping and sync-history-clearing
    /// schedules: the versioning manager calls it when one of them changes.
    /// </summary>
    internal interface ISchedulerManager
    {
        void OnScheduleConfigurationChanged(object sender, VersioningManagerEventArgs args);
    }
}
