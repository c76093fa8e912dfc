/*
 * Lets the user edit a weekly schedule as a number of weeks: the constructor loads the count from
 * an existing weekly timetable, and TimePeriod multiplies it back into days.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.Scheduler.Controls
{
	/// <summary>
	/// Represents control for the weekly schedule.
	/// </summary>
	public partial class SchedulerWeeklyControl : UserControl, Torritix.QuickConnect.UI.Scheduler.IScheduleControl
	{
		private const int WEEK_DAYS_COUNT = 7;

		public SchedulerWeeklyControl(BaseTimetable t)
			: this()
		{
			// The default of one week applies unless a weekly timetable is given.
			TimeSpan ts = new TimeSpan(WEEK_DAYS_COUNT,0,0,0);

			if (t != null && t.ScheduleType == ScheduleType.Weekly)
			{
				ts = t.Period;
			}

			// Integer division drops partial weeks: a 10-day period shows as 1, which TimePeriod
			// returns as 7 days.
			this.numValue.Value = ts.Days / WEEK_DAYS_COUNT;
		}

		public SchedulerWeeklyControl()
		{
			this.InitializeComponent();
		}

		#region IScheduleControl Members

		public ScheduleType SchedulerType
		{
			get
			{
				return ScheduleType.Weekly;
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
				return new TimeSpan(this.numValue.Value *WEEK_DAYS_COUNT, 0, 0, 0);
			}
		}

		#endregion

	}
}
