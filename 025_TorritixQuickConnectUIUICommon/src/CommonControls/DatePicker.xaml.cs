using System;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Picks a date; every change of CurrentlySelectedDate, from the calendar or from code, raises
    /// SelectedDateChanged. Clearing the calendar's text keeps the last date.
    /// </summary>
    public partial class DatePicker : UserControl
    {
        public static readonly DependencyProperty CurrentlySelectedDateProperty =
            DependencyProperty.Register("CurrentlySelectedDate", typeof(DateTime), typeof(DatePicker),
            new FrameworkPropertyMetadata(DateTime.Today, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CurrentlySelectedDatePropertyChanged));

        public static readonly RoutedEvent SelectedDateChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble, typeof(DateSelectedChangedEventHandler), typeof(DatePicker));

        public DatePicker()
        {
            InitializeComponent();
            innerDatePicker.SelectedDate = CurrentlySelectedDate;
        }

        public DateTime CurrentlySelectedDate
        {
            get { return (DateTime)GetValue(CurrentlySelectedDateProperty); }
            set { SetValue(CurrentlySelectedDateProperty, value); }
        }

        public event DateSelectedChangedEventHandler SelectedDateChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }

        private static void CurrentlySelectedDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DatePicker picker = (DatePicker)d;
            DateTime newDate = (DateTime)e.NewValue;
            if (picker.innerDatePicker.SelectedDate != newDate)
            {
                picker.innerDatePicker.SelectedDate = newDate;
            }
            picker.RaiseEvent(new DateSelectedChangedRoutedEventArgs(SelectedDateChangedEvent)
            {
                OldDate = (DateTime)e.OldValue,
                NewDate = newDate
            });
        }

        private void InnerDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The inner control's own event bubbles too; it is not this control's event.
            e.Handled = true;
            if (innerDatePicker.SelectedDate.HasValue)
            {
                CurrentlySelectedDate = innerDatePicker.SelectedDate.Value;
            }
        }
    }
}
