/*
 * A splash window that switches its splash control's IsOn flag on once the window has loaded and
 * off when it starts closing.
 */
using System.Windows;
using System.ComponentModel;
using Torritix.QuickConnect.UI.UICommon.CommonControls;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
            // IsOn is set in the Loaded handler rather than in the constructor, which means it
            // changes only after the window's content has been loaded.
            this.Loaded += new RoutedEventHandler(SplashWindow_Loaded);
            this.Closing += new CancelEventHandler(SplashWindow_Closing);
        }

        /// <summary>
        /// Runs while the window is closing and turns the splash off before the window goes away.
        /// </summary>
        private void SplashWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.splash.IsOn = false;
        }

        void SplashWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.splash.IsOn = true;
        }
    }
}
