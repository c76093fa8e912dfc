/*
 * One unit of work that a schedule runs each time it fires.
 */
namespace Torritix.QuickConnect.Scheduling
{
    public interface IScheduleEntry
    {
        void Execute();
    }
}
