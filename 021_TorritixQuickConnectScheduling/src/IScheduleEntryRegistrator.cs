/*
 * Adds entries to, or removes them from, a schedule's set of entries.
 */
namespace Torritix.QuickConnect.Scheduling
{
    public interface IScheduleEntryRegistrator
    {
        void Register(IScheduleEntry scheduledEntry);

        void Unregister(IScheduleEntry scheduledEntry);
    }
}
