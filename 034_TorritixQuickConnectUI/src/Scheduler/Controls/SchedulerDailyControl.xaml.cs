/*
 * Lets the user edit a daily schedule as a whole number of days: the constructor loads the count
 * from an existing daily timetable, and TimePeriod turns it back into a TimeSpan.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.Scheduler.Controls
{
	/// <summary>
	/// Represents control for the daily schedule.
	/// </summary>
	public partial class SchedulerDailyControl : UserControl, Torritix.QuickConnect.UI.Scheduler.IScheduleControl
	{
		public SchedulerDailyControl(BaseTimetable t)
			: this()
		{
			TimeSpan ts = new TimeSpan(1,0,0,0);

			if (t != null && t.ScheduleType == ScheduleType.Daily)
			{
				ts = t.Period;
			}

			// Only whole days survive: a 36-hour period shows as 1. Without a daily timetable, the
			// count defaults to one day.
			this.numValue.Value = ts.Days;
		}

		public SchedulerDailyControl()
		{
			this.InitializeComponent();
		}

		#region IScheduleControl Members

		public ScheduleType SchedulerType
		{
			get
			{
				return ScheduleType.Daily;
			}
		}

		#endregion

		#region IScheduleControl Members

		public UserControl Content
		{
			get
			{
				return this;
			}
		}

		public TimeSpan TimePeriod
		{
			get
			{
				return new TimeSpan(this.numValue.Value, 0, 0, 0);
			}
		}

		#endregion

	}
}
