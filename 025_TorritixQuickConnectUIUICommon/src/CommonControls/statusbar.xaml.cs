/*
 * Shows an item count and a busy flag as dependency properties for its XAML to display. Start
 * resets the count and turns the flag on, and Stop turns the flag off through the control's
 * Dispatcher.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Interaction logic for statusbar.xaml
    /// </summary>
    public partial class StatusBar : UserControl
    {
        #region props

        #region ItemsCount

        public static readonly DependencyProperty ItemsCountProperty =
            DependencyProperty.Register("ItemsCount", typeof(int), typeof(StatusBar),
            new PropertyMetadata(0));

        public int ItemsCount
        {
            get { return (int)GetValue(ItemsCountProperty); }
            set { SetValue(ItemsCountProperty, value); }
        }

        #endregion

        #region IsWorking

        public static readonly DependencyProperty IsWorkingProperty =
            DependencyProperty.Register("IsWorking", typeof(bool), typeof(StatusBar),
            new PropertyMetadata(false));

        public bool IsWorking
        {
            get { return (bool)GetValue(IsWorkingProperty); }
            set { SetValue(IsWorkingProperty, value); }
        }

        #endregion

        #endregion

        public StatusBar()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Sets dependency properties directly, so it must be called on the control's UI thread.
        /// </summary>
        public void Start()
        {

            ItemsCount = 0;
            IsWorking = true;
        }

        public void Stop()
        {
            // Invoke runs the change on the UI thread and blocks the caller until it finishes, so
            // Stop can be called from a worker thread; the Windows Forms MethodInvoker type only
            // supplies a parameterless delegate.
            Dispatcher.Invoke(DispatcherPriority.Normal,
                              (System.Windows.Forms.MethodInvoker)(() => { IsWorking = false; }));
        }
    }
}
