/*
 * Adds and removes schedule entries; ISchedule inherits this contract.
 */
namespace JalneBex.Scheduling
{
	public interface IScheduleEntryRegistrator
	{
		void Register(IScheduleEntry scheduledEntry);
		void Unregister(IScheduleEntry scheduledEntry);
	}
}
