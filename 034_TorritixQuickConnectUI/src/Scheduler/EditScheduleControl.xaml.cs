/*
 * Edits a schedule held in a SchedulerEditData data context. A combo box picks the schedule type,
 * and a keyed collection holds one editor per type (daily, hourly, weekly), of which the selected
 * one is shown in the content area. Each data context change rebuilds the editors from the data's
 * time table and loads the frequency and start time into the controls. After that, picker and
 * numeric box events write start time, frequency and period straight back into that same data
 * object.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Scheduler.Controls;
using Torritix.QuickConnect.UI.UICommon.CommonControls;

namespace Torritix.QuickConnect.UI.Scheduler
{
    /// <summary>
    /// Each editor is keyed by its SchedulerType, so adding a second editor of the same type throws
    /// and Items[type] finds the editor for a type.
    /// </summary>
    public class ScheduleControlCollection : KeyedCollection<ScheduleType, IScheduleControl>
    {
        protected override ScheduleType GetKeyForItem(IScheduleControl item)
        {
            return item.SchedulerType;
        }
    }

    /// <summary>
    /// Interaction logic for EditScheduleControl.xaml
    /// </summary>
    public partial class EditScheduleControl : UserControl
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ScheduleControlCollection), typeof(EditScheduleControl), new PropertyMetadata(null));
        private SchedulerEditData _data;

        public ScheduleControlCollection Items
        {
            get { return (ScheduleControlCollection)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public EditScheduleControl()
        {
            InitializeComponent();
            DataContextChanged += SchedulerEdit1_DataContextChanged;

            Items = new ScheduleControlCollection();
            boxTables.SelectionChanged += (sender, e) => { SelectScheduleType(); };
        }

        /// <summary>
        /// Joins the new time with the day held by the date picker. Seconds are dropped, so a time
        /// of 14:30:45 stores 14:30:00 on that day.
        /// </summary>
        private void TimeSelectedChanged(object sender, TimeSelectedChangedRoutedEventArgs e)
        {
            TimeSpan selectedTime = e.NewTime;
            DateTime selectedDate = DatePicker.CurrentlySelectedDate;
            _data.TaskStartDateTime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day,
                                                   selectedTime.Hours,
                                                   selectedTime.Minutes, 0);
        }

        /// <summary>
        /// Mirror of the time handler: it takes the new day and the time picker's current hours and
        /// minutes, and seconds are set to 0.
        /// </summary>
        public void DateSelectedChangedEventHandler(object sender, DateSelectedChangedRoutedEventArgs e)
        {
            DateTime selectedDate = e.NewDate;
            TimeSpan selectedTime = TimePicker.SelectedTime;
            _data.TaskStartDateTime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day,
                                                   selectedTime.Hours,
                                                   selectedTime.Minutes, 0);
        }

        /// <summary>
        /// Every data context change runs Init again. The two picker handlers are detached first
        /// and attached again afterwards, and Init empties Items before adding the editors.
        /// </summary>
        private void SchedulerEdit1_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Removing first means repeated context changes never attach a handler twice. While
            // the handlers are off, Init's setting of the pickers from the loaded data cannot
            // write a half-updated start time back.
            TimePicker.SelectedTimeChanged -= TimeSelectedChanged;
            DatePicker.SelectedDateChanged -= DateSelectedChangedEventHandler;
            _data = DataContext as SchedulerEditData;
            // The handlers stay detached while the context is not SchedulerEditData, so the
            // pickers then change no data.
            if (_data == null)
                return;

            Init();

            TimePicker.SelectedTimeChanged += TimeSelectedChanged;
            DatePicker.SelectedDateChanged += DateSelectedChangedEventHandler;
        }

        private void Init()
        {
            // All three editors read and show the same TimeTable instance from the current data.
            var dailyControl = new SchedulerDailyControl(_data.TimeTable);
            var hourlyControl = new ScheduleHourlyControl(_data.TimeTable);
            var weeklyControl = new SchedulerWeeklyControl(_data.TimeTable);

            dailyControl.numValue.ValueApplied += numValue_ValueApplied;
            weeklyControl.numValue.ValueApplied += numValue_ValueApplied;
            hourlyControl.boxHour.ValueApplied += numValue_ValueApplied;
            hourlyControl.boxMinute.ValueApplied += numValue_ValueApplied;
            // The enum's integer value is used as the combo box index, so the box's items must be
            // listed in ScheduleType order.
            var intFrequency = (int)_data.TaskFrequency;

            // Clearing first is required because the keyed collection throws on a duplicate type
            // when Init runs again.
            Items.Clear();
            Items.Add(dailyControl);
            Items.Add(hourlyControl);
            Items.Add(weeklyControl);

            //Means that we load right task, and we don't need make again selection
            if (boxTables.SelectedIndex != intFrequency)
            {
                // Changing the index raises SelectionChanged, whose handler calls
                // SelectScheduleType. When the index is already right, no event fires and the call
                // is made directly, so either way the frequency, period and content get refreshed.
                boxTables.SelectedIndex = intFrequency;
            }
            else
                SelectScheduleType();
            // These setters run while the picker handlers are still detached.
            TimePicker.SelectedTime = _data.TaskStartDateTime.TimeOfDay;
            DatePicker.CurrentlySelectedDate = _data.TaskStartDateTime;
        }

        private void numValue_ValueApplied(object sender, EventArgs e)
        {
            // Walks up two Parent levels from the numeric box to its editor. This assumes the box
            // sits in a panel whose parent is the IScheduleControl, and the cast throws if it does
            // not.
            IScheduleControl scheduleControl = (IScheduleControl)((sender as NumericUpDown).Parent as FrameworkElement).Parent;
            _data.TaskPeriod = scheduleControl.TimePeriod;
        }

        private void SelectScheduleType()
        {
            // A null selection leaves the data and the content area unchanged.
            if (boxTables.SelectedItem != null)
            {
                var selectedSchedulerType = (ScheduleType)boxTables.SelectedItem;
                _data.TaskFrequency = selectedSchedulerType;
                // The period comes from the editor of the chosen type. The indexer throws if Items
                // holds no editor for that type.
                _data.TaskPeriod = Items[selectedSchedulerType].TimePeriod;
                ContentArea.Content = Items[selectedSchedulerType].Content;
            }
        }
    }
}
