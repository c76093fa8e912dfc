using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Picks a time of day to the minute (hour and minute lists); every change of SelectedTime,
    /// from the lists or from code, raises SelectedTimeChanged.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        public static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register("SelectedTime", typeof(TimeSpan), typeof(TimePicker),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedTimePropertyChanged));

        public static readonly RoutedEvent SelectedTimeChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedTimeChanged", RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        private bool _updatingBoxes;

        public TimePicker()
        {
            InitializeComponent();
            boxHours.ItemsSource = Enumerable.Range(0, 24).ToList();
            boxMinutes.ItemsSource = Enumerable.Range(0, 60).ToList();
            ShowTime(SelectedTime);
        }

        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public event TimeSelectedChangedEventHandler SelectedTimeChanged
        {
            add { AddHandler(SelectedTimeChangedEvent, value); }
            remove { RemoveHandler(SelectedTimeChangedEvent, value); }
        }

        private static void SelectedTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)d;
            picker.ShowTime((TimeSpan)e.NewValue);
            picker.RaiseEvent(new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent)
            {
                OldTime = (TimeSpan)e.OldValue,
                NewTime = (TimeSpan)e.NewValue
            });
        }

        private void ShowTime(TimeSpan time)
        {
            _updatingBoxes = true;
            boxHours.SelectedItem = time.Hours;
            boxMinutes.SelectedItem = time.Minutes;
            _updatingBoxes = false;
        }

        private void Box_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_updatingBoxes && boxHours.SelectedItem != null && boxMinutes.SelectedItem != null)
            {
                SelectedTime = new TimeSpan((int)boxHours.SelectedItem, (int)boxMinutes.SelectedItem, 0);
            }
        }
    }
}
