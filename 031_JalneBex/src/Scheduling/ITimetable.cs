using System;

namespace JalneBex.Scheduling
{
	public interface ITimetable
	{
		/// <summary>
		/// Returns the first run time after currentTime.
		/// </summary>
		DateTime GetNextTime(DateTime currentTime);
	}
}
