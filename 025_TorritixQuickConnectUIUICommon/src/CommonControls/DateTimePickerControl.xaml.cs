/*
 * Wraps a Windows Forms date-time picker in a WPF control and keeps its value in step with the
 * two-way Value dependency property. The property callback pushes changes to Value into the inner
 * picker, and the inner picker's ValueChanged writes back into Value. The display format is fixed
 * once at construction from the current culture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    public partial class DateTimePickerControl : UserControl
    {
        #region Dependency properties

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime), typeof(DateTimePickerControl),
            new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValueChanged));

        #endregion Dependency properties

        #region Properties

        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion Properties

        #region Event handlers

        /// <summary>
        /// The round trip through the inner picker ends because setting a dependency property to an
        /// equal value raises no further change callback.
        /// </summary>
        static void ValueChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            var value = (DateTime)args.NewValue;
            var dateTimePickerControl = depObject as DateTimePickerControl;
            dateTimePickerControl.innerDateTimePicker.Value = value;
        }

        #endregion Event handlers

        #region Ctors

        public DateTimePickerControl()
        {
            InitializeComponent();
            innerDateTimePicker.ValueChanged += (sender, e) => { Value = innerDateTimePicker.Value; };

            SetDateTimeFormatBaseOnCurrentCulture();
        }

        private void SetDateTimeFormatBaseOnCurrentCulture()
        {
            var currentCulture = CultureInfo.CurrentCulture;
            innerDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            // With en-US patterns this yields "M/d/yyyy h:mm tt". The culture read here is the one
            // current when the control is built.
            innerDateTimePicker.CustomFormat = string.Format("{0} {1}", currentCulture.DateTimeFormat.ShortDatePattern, currentCulture.DateTimeFormat.ShortTimePattern);
        }

        #endregion Ctors

        private void innerDateTimePicker_Validated(object sender, EventArgs e)
        {
        }
    }
}
