using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Torritix.QuickConnect.UI;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Scheduler
{
    public partial class EditSchedule_Page2 : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Registered without metadata, so the default is null.
        /// </summary>
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(EditSchedule_Page2));
        public virtual string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so the description shows unless a caller turns it off.
        /// </summary>
        public static DependencyProperty ShowDescriptionProperty = DependencyProperty.Register("ShowDescription", typeof(bool), typeof(EditSchedule_Page2), new PropertyMetadata(true));
        public virtual bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            set { SetValue(ShowDescriptionProperty, value); }
        }

        #endregion /* Dependency Properties */
        #region Constructors
        public EditSchedule_Page2()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(EditSchedule_Page2_Loaded);
        }


        private void EditSchedule_Page2_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion
    }

    /// <summary>
    /// Base class that keeps a information entered for editing schedule settings.
    /// </summary>
    public class SchedulerEditData : Notifier
    {
        private bool _isSchedulerEnabled;

        /// <summary>
        /// Checkbox value that tells either scheduling is enaled or not.
        /// </summary>
        public bool IsSchedulerEnabled
        {
            get { return _isSchedulerEnabled; }
            set 
            { 
                _isSchedulerEnabled = value;
                // Only this property raises a change notification; changes to the other settings
                // are not announced to bindings.
                Notify("IsSchedulerEnabled");
            }
        }
                
        public ScheduleType TaskFrequency { get; set;}

        public DateTime TaskStartDateTime { get; set; }

        public TimeSpan TaskPeriod { get; set; }

        public BaseTimetable TimeTable { get; set; }

        public ServiceInstanceInfo[] ServiceInstances { get; set; }

        /// <summary>
        /// The ID for service instance that will be ran.
        /// </summary>
        public Guid ServiceIdToRun { get; set; }

        /// <summary>
        /// Defaults to a disabled schedule starting at the current local minute and repeating
        /// daily.
        /// </summary>
        public SchedulerEditData()
        {

            IsSchedulerEnabled = false;
            TaskFrequency = ScheduleType.Daily;
            DateTime nowTime = DateTime.Now;
            // Seconds and smaller parts are dropped, e.g. 14:37:52.8 becomes 14:37:00.
            TaskStartDateTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, nowTime.Minute, 0);
            TaskPeriod = TimeSpan.FromDays(1);
            // The day count comes from TaskPeriod, so the one-day period gives an interval of 1; a
            // period under a day would truncate to 0.
            TimeTable = new DailyTimetable(TaskStartDateTime, (int)TaskPeriod.TotalDays);
        }
    }

    public class SchedulerClearSyncHistoryEditData : SchedulerEditData
    {
        public ClearSyncHistorySettings ClearSettings { get; set; }
    }

    /// <summary>
    /// Keeps a information entered for editing schedule settings for synchronization pair.
    /// </summary>
    public class SchedulerMappingEditData : SchedulerEditData
    {
        public Guid ConnectionsPairId { get; set; }
        public Guid ConnectionTypesPairId { get; set; }
    }

    /// <summary>
    /// Keeps a information about single workflow step.
    /// </summary>
    public class SchedulerWorkflowStep
    {
        /// <summary>
        /// The LinkId of the step.
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// The name of step for display.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The flag whether the single step should be scheduled to run.
        /// </summary>
        public bool IsScheduled { get; set;}
    }

    /// <summary>
    /// Keeps a information entered for editing schedule settings for workflow.
    /// </summary>
    public class SchedulerWorkflowEditData : SchedulerEditData
    {
        /// <summary>
        /// The ID of the workflow.
        /// </summary>
        public Guid WorkflowId { get; set; }

        /// <summary>
        /// The list of steps in the workflow.
        /// </summary>
        public List<SchedulerWorkflowStep> SchedulerWorkflowSteps { get; set; }

        /// <summary>
        /// Starts with an empty step list so callers can add steps without a null check.
        /// </summary>
        public SchedulerWorkflowEditData()
        {
            SchedulerWorkflowSteps = new List<SchedulerWorkflowStep>();
        }
    }
}
