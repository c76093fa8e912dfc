namespace JalneBex.Scheduling.Timetables
{
	using System;

	/// <summary>
	///   Type of the schedule
	/// </summary>
	[Serializable]
	public enum ScheduleType
	{
		/// <summary>
		///   Daily
		/// </summary>
		Daily,

		/// <summary>
		///   Hourly
		/// </summary>
		Hourly,

		/// <summary>
		///   Weekly
		/// </summary>
		Weekly
	}
}
