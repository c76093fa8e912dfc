/*
 * Contract for a schedule editor that exposes its schedule type, its UserControl content and the
 * selected time period.
 */
using System;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.Scheduler
{
    public interface IScheduleControl
    {
        ScheduleType SchedulerType
        {
            get;
        }

        UserControl Content
        {
            get;
        }

        TimeSpan TimePeriod
        {
            get;
        }
    }
}
