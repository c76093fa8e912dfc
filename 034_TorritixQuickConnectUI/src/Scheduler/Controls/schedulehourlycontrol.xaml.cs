/*
 * WPF control that edits an hourly schedule period through hour and minute boxes, filling them
 * from a timetable and reading them back as a TimeSpan.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.CommonControls;

namespace Torritix.QuickConnect.UI.Scheduler.Controls
{
    /// <summary>
    /// Interaction logic for ScheduleHourlyControl.xaml
    /// </summary>
    public partial class ScheduleHourlyControl : UserControl, IScheduleControl
    {
        private const int DAY_HOURS_COUNT = 24;
        public ScheduleHourlyControl(BaseTimetable t)
            : this()
        {
            // Arguments are days, hours, minutes, seconds, so this defaults to one minute when the
            // timetable is null or not hourly.
            TimeSpan ts = new TimeSpan(0, 0, 1, 0);
            if (t != null && t.ScheduleType == ScheduleType.Hourly)
            {
                ts = t.Period;
            }
            // Only the Hours and Minutes parts are shown, so a period of 1 day 2:30 displays as 2
            // and 30.
            this.boxHour.Value = ts.Hours;
            this.boxMinute.Value = ts.Minutes;
        }

        public ScheduleHourlyControl()
        {
            InitializeComponent();
        }

        public ScheduleType SchedulerType
        {
            get { return ScheduleType.Hourly; }
        }

        public UserControl Content
        {
            get { return this; }
        }

        public TimeSpan TimePeriod
        {
            get {
                // Days and seconds are always zero here.
                return new TimeSpan(0, this.boxHour.Value, this.boxMinute.Value, 0);
            }
        }
    }
}
